/*
 * Supports property lists with two parts. A template selector gives items whose Type is "combo"
 * the combo template and all others the edit template. VideoProperty is a bindable extended
 * property of a video. Setting its Value writes to the static catalog service while the static
 * sCanEdit is on, and LoadValue fills it without writing back. Expand state is remembered per
 * group name in a static dictionary shared by all instances, so a group in a new list can return
 * to how it was left.
 */
using System;
using System.Collections.Generic;
using ZalnoNia.RemoteCatalogService;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZalnoNia
{
    public class PropertyTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EditTemplate { get; set; }
        
        public DataTemplate ComboTemplate { get; set; }

        /// <summary>
        /// Anything that is neither property type, including null, gets EditTemplate. So does any
        /// Type other than exactly "combo", since the comparison is case-sensitive.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ThumbnailProperty)
            {
                if ((item as ThumbnailProperty).Type == "combo")
                {
                    return ComboTemplate;
        }
            }
            else if (item is VideoProperty)
            {
                if ((item as VideoProperty).Type == "combo")
                {
                    return ComboTemplate;
                }
            }

            return EditTemplate;
        }
    }

    public class VideoProperty : INotifyPropertyChanged
    {
        public static IVideoCatalogService sVideoCatalog;
        public int Property { get; set; }
        public int VideoID { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }        
        public static bool sCanEdit = true;
        public bool IsReadOnly { get { return !sCanEdit; } }
        public bool CanEdit { get { return sCanEdit; } }

        bool m_IsExpanded;
        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                m_IsExpanded = value;
                // A property with no group still notifies but stores nothing. Storing under the
                // group name records the state for the whole group, but other members' fields
                // change only when they call RestoreExpandState.
                if (m_Group != null) sGroupExpandState[m_Group] = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Shared expand/collapse state keyed by group name. Static so it outlives any one property list.
        /// </summary>
        public static readonly Dictionary<string, bool> sGroupExpandState = new Dictionary<string, bool>();

        /// <summary>
        /// Applies the remembered expand state for this property's group, if any. Groups with no
        /// stored state keep their current value.
        /// </summary>
        public void RestoreExpandState()
        {
            bool expanded;
            // This sets the field directly and raises no notification, so it must run before the
            // item is bound for the view to show the restored state.
            if (m_Group != null && sGroupExpandState.TryGetValue(m_Group, out expanded))
                m_IsExpanded = expanded;
        }

        string m_Group;
        public string Group
        {
            get { return m_Group; }
            set
            {
                // Changing Group does not reload the expand state; call RestoreExpandState after
                // assigning it.
                m_Group = value;
                NotifyPropertyChanged("Group");
            }
        }

        string m_Value;
        public string Value
        {
            get { return m_Value; }
            set 
            { 
                // An equal value causes no write. Otherwise the catalog is updated on every change
                // while sCanEdit is on, using this object's VideoID and Label.
                if (m_Value != value)
                {
                    m_Value = value;
                    if (sCanEdit)
                        sVideoCatalog.SetVideoFileExtendedProperty(this.VideoID, this.Label, this.Value);                                   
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
        /// Used for filling from the server. It raises the Value notification and never calls the
        /// service.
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
