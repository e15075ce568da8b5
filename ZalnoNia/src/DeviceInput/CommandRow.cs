using System.ComponentModel;

namespace ZalnoNia.DeviceInput
{
    /// <summary>
    /// One catalog-command row on the remote-control settings page. Binds
    /// <see cref="HotKeyEntry"/>'s device controls.
    /// </summary>
    public class CommandRow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void Notify(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>Display name, shown in the row's first column.</summary>
        public string Name { get; set; }

        /// <summary>One-line description shown under the name.</summary>
        public string Description { get; set; }

        /// <summary>The command's invariant name, used as the lookup key.</summary>
        public string InvariantName { get; set; }

        /// <summary>The editor's working copy.</summary>
        public HotKeyEntry Entry { get; set; }

        private string m_DeviceControls = "";
        public string DeviceControls
        {
            get { return m_DeviceControls; }
            // DeviceDisplay is derived from this field, so it must be raised as well or the button
            // keeps showing the old binding. Both events fire on every assignment, even when the
            // value is unchanged.
            set { m_DeviceControls = value; Notify("DeviceControls"); Notify("DeviceDisplay"); }
        }

        private bool m_Capturing;
        public bool Capturing
        {
            get { return m_Capturing; }
            // Toggling capture switches DeviceDisplay between the prompt and the bound controls,
            // so it is raised here too.
            set { m_Capturing = value; Notify("Capturing"); Notify("DeviceDisplay"); }
        }

        /// <summary>What the button shows: the remote prompt while capturing.</summary>
        public string DeviceDisplay
        {
            get { return m_Capturing ? Prompt() : m_DeviceControls; }
        }

        private static string Prompt()
        {
            // Falls back to the built-in text when the resource is missing or is not a string.
            // Needs a running WPF Application, since Application.Current is dereferenced.
            return System.Windows.Application.Current.TryFindResource(
                "DeviceInput_LearnPrompt") as string ?? "Touch a control...";
        }
    }
}
