/*
 * Holds a device's id, display name and connection flag; only setting Connected raises
 * PropertyChanged, so listeners see connection changes but not id or name changes.
 */
using System.ComponentModel;

namespace ZalnoNia.DeviceInput {
    public class DeviceStatus : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        public string DeviceId { get; set; }
        public string DisplayName { get; set; }

        private bool m_Connected;
        public bool Connected {
            get { return m_Connected; }
            set {
                m_Connected = value;
                // Raised on every assignment, even when the new value equals the old one.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Connected"));
            }
        }
    }
}
