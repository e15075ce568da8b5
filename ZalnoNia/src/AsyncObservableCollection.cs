using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace ZalnoNia
{
    /// <summary>
    /// An ObservableCollection that may be filled on a worker thread: change events are raised on
    /// the synchronization context it was created on (the UI thread for a collection made there).
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        readonly SynchronizationContext m_Context = SynchronizationContext.Current;

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> list) : base(list)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (m_Context == null || SynchronizationContext.Current == m_Context)
                base.OnCollectionChanged(e);
            else
                m_Context.Send(_ => base.OnCollectionChanged(e), null);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (m_Context == null || SynchronizationContext.Current == m_Context)
                base.OnPropertyChanged(e);
            else
                m_Context.Send(_ => base.OnPropertyChanged(e), null);
        }
    }
}
