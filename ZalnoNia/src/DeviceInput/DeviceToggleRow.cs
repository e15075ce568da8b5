using System.ComponentModel;

namespace ZalnoNia.DeviceInput
{
    /// <summary>
    /// One device row on the remote-control settings page: enable checkbox +
    /// connection status.
    /// </summary>
    public class DeviceToggleRow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Identifier of the device.</summary>
        public string DeviceId { get; set; }

        /// <summary>Translated device name.</summary>
        public string DisplayName { get; set; }

        /// <summary>Translated hover description.</summary>
        public string ToolTip { get; set; }

        public DeviceStatus Status { get; set; }

        private bool m_Enabled;
        public bool Enabled
        {
            get { return m_Enabled; }
            // Raises Enabled on every assignment, even when the checkbox value is unchanged, so
            // listeners must tolerate repeated notifications.
            set { m_Enabled = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Enabled")); }
        }
    }
}
