/*
 * Extends Subtitle with a search-result flag that notifies bindings when it changes, a tooltip
 * showing the start–end range as clock time, and an image ID taken from the main window's cached
 * thumbnail at the subtitle's midpoint.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    public class SubtitleItem : Subtitle
    {
        bool IsSearchResultValue = false;
        public bool IsSearchResult
        {
            get
            {
                return IsSearchResultValue;
            }
            set
            {
                // The notification is raised only on an actual change, so setting the same value
                // again fires no event.
                if (IsSearchResultValue.Equals(value) == false)
                {
                    IsSearchResultValue = value;
                    RaisePropertyChanged("IsSearchResult");
                }
            }
        }

        public string Tooltip
        {
            get
            {
                DateTime t1;
                t1 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Unspecified); // whole second, 1/2sec rounded
                // Adding half a second rounds to the nearest whole second before HH:mm:ss drops
                // fractions, e.g. 61.6 becomes 62.1 and shows "00:01:02".
                t1 = t1.AddSeconds(StartTime + .5);
                string s1 = string.Format("{0:HH:mm:ss}", t1);

                DateTime t2;
                t2 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Unspecified); // whole second, 1/2sec rounded
                t2 = t2.AddSeconds(EndTime + .5);
                string s2 = string.Format("{0:HH:mm:ss}", t2);

                return string.Format("[ {0} - {1} ] ", s1, s2);
            }
        }

        public long ImageID
        {
            get
            {
                // The midpoint is truncated to a whole number, e.g. 10 and 15 give 12.5 and then
                // 12.
                return MainWindow.m_MainWindow.GetCachedThumbnailAtTime((long)(StartTime + ((EndTime - StartTime) / 2.0))).ID;
            }
        }


        public SubtitleItem()
            : base()
        {
        }

    }  // end class




} // end namespace
