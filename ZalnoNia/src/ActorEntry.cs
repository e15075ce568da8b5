/*
 * Wraps a catalog Actor for data binding: ID, name, bio and link read and write through to the
 * wrapped record, trimming strings on set and raising PropertyChanged with the property's name,
 * while the portrait properties live only on this wrapper and raise no notification.
 */
using System.ComponentModel;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    public class ActorEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Must be assigned before any wrapped property is read or written.
        /// </summary>
        public Actor m_Data;

        public int ID { get => m_Data.ID; set { m_Data.ID = value; OnPropertyChanged("ID"); } }
        /// <summary>
        /// Trim runs before the store, so assigning null throws and leaves the record unchanged.
        /// </summary>
        public string FirstName { get => m_Data.FirstName; set { m_Data.FirstName = value.Trim(); OnPropertyChanged("FirstName"); } }
        public string LastName { get => m_Data.LastName; set { m_Data.LastName = value.Trim(); OnPropertyChanged("LastName"); } }
        public string Bio { get => m_Data.Bio; set { m_Data.Bio = value.Trim(); OnPropertyChanged("Bio"); } }
        public string Link { get => m_Data.Link; set { m_Data.Link = value.Trim(); OnPropertyChanged("Link"); } }
        public string PortraitPath { get; set; }
        public byte[] PortraitImageData { get; set; }
        public System.Windows.Media.ImageSource Portrait { get; set; }
        /// <summary>
        /// Always returns null.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage Result { get => null; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
