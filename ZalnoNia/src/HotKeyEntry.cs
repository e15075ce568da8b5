/*
 * A bindable pair of a command and its shortcut that raises a change notification whenever the
 * shortcut is replaced.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace ZalnoNia
{
    /// <summary>One command in the shortcut editor with its keyboard shortcut.</summary>
    public class HotKeyEntry : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Display name (translated).</summary>
        public string Name { get; set; }
        public string Description { get; set; }
        public ICommand command;

        private Hotkey m_Hotkey = new Hotkey();
        public Hotkey Hotkey
        {
            get { return m_Hotkey; }
            // Null becomes a new empty Hotkey, so readers can use Hotkey.Key without a null check.
            set { m_Hotkey = value ?? new Hotkey(); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Hotkey")); }
        }
    }
}
