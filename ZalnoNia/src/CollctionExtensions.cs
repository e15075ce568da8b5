using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZalnoNia
{
    public static class CollctionExtensions
    {
        public static void Sort<TSource, TKey>(this ObservableCollection<TSource> source, Func<TSource, TKey> keySelector)
        {
            if (source == null) return;

            // Use a comparer for the type of the key
            Comparer<TKey> comparer = Comparer<TKey>.Default;

            // Get a count of the number of items in the collection
            int count = source.Count;

            // Bubble sort the collection 
            // https://en.wikipedia.org/wiki/Bubble_sort
            for (int j = count - 1; j >= 0; j--)
            {
                for (int i = 1; i <= j; i++)
                {

                    var o1 = source[i - 1];
                    var o2 = source[i];

                    // Only a strictly greater key swaps, so items with equal keys keep their
                    // relative order.
                    if (comparer.Compare(keySelector(o1), keySelector(o2)) > 0)
                    {
                        // Each swap is a remove plus an insert, so observers see two
                        // collection-change events per swap.
                        source.Remove(o1);
                        source.Insert(i, o1);
                    }
                }
            }
        }
    }
}
