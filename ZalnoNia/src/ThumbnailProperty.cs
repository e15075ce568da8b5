/*
 * Holds one extended property of a thumbnail for data binding. Setting Value stores the text and,
 * while the static sCanEdit flag is on, writes it straight to the remote catalog held in the
 * static sVideoCatalog. LoadValue stores a value and raises a change notification without writing
 * back. Both static fields are shared by every instance, and sVideoCatalog must be set before any
 * Value change made while sCanEdit is true.
 */
using System;
using System.Collections.Generic;
using ZalnoNia.RemoteCatalogService;
using System.ComponentModel;

namespace ZalnoNia
{
    class ThumbnailProperty : INotifyPropertyChanged
    {
        public static IVideoCatalogService sVideoCatalog;
        public int ThumbnailID { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }        
        public static bool sCanEdit = true;
        public bool IsReadOnly { get { return !sCanEdit; } }
        public bool CanEdit { get { return sCanEdit; } }
       
        string m_Value;
        public string Value
        {
            get { return m_Value; }
            set 
            { 
                // Assigning an equal value skips both the store and the service call, so rebinding
                // the same text sends nothing.
                if (m_Value != value)
                {
                    m_Value = value;
                    if (sCanEdit)
                        sVideoCatalog.SetThumbnailExtendedProperty(this.ThumbnailID, this.Label, this.Value);                                   
                }
            }
        }

        public List<string> ComboOptions { get; set; }

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region notify change methods

        private void NotifyPropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }

        /// <summary>
        /// Used for filling from the server. It raises the Value notification but never writes
        /// back, while the Value setter writes back but raises no notification.
        /// </summary>
        public void LoadValue(string value)
        {
            if (m_Value != value)
            {
                m_Value = value;
                NotifyPropertyChanged("Value");
            }
        }

        #endregion
    }
}
