/*
 * Captures a keyboard shortcut typed into the control. Its preview key-down handler swallows each
 * key press and turns it into a Hotkey value, which is written to the Hotkey dependency property,
 * and Error is reset to empty each time. An unmodified Delete, Backspace or Escape stores an empty
 * Hotkey instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalnoNia
{
    public partial class HotKeyEditorControl : UserControl
    {
        public Hotkey Hotkey
        {
            get { return (Hotkey)GetValue(HotkeyProperty); }
            set { SetValue(HotkeyProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default, so each Hotkey the key handler assigns flows back to a bound
        /// source without the binding having to ask for TwoWay.
        /// </summary>
        public static readonly DependencyProperty HotkeyProperty =
            DependencyProperty.Register("Hotkey", typeof(Hotkey), typeof(HotKeyEditorControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public string Error
        {
            get { return (string)GetValue(ErrorProperty); }
            set { SetValue(ErrorProperty, value); }
        }

        public static readonly DependencyProperty ErrorProperty =
            DependencyProperty.Register("Error", typeof(string), typeof(HotKeyEditorControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public HotKeyEditorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true when pressed equals any of the three keys.
        /// </summary>
        private bool IsEither(Key pressed, Key check1, Key check2, Key check3)
        {
            if ((pressed == check1) || (pressed == check2) || (pressed == check3))
                return true;

            return false;
        }

        private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Fetch the actual shortcut key.
            var pressedModifiers = Keyboard.Modifiers;
            var pressedKey = e.Key;
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
            // Alt+F reads Key.System first and then Key.F.
            if (pressedKey == Key.System)
            {
                pressedKey = e.SystemKey;
            }

            // Mark as handled, so that the control isn't updated by the system.
            e.Handled = true;

            // Delete, Backspace or Escape without modifiers clears the hotkey.
            if ((pressedModifiers == ModifierKeys.None) &&
                (IsEither(pressedKey, Key.Delete, Key.Back, Key.Escape)))
            {
                Error = "";
                Hotkey = new Hotkey();
                return;
            }
            // Otherwise it contains both a key and the pressedModifiers.
            Error = "";
            // A lone modifier press also lands here, stored as the key (for example Key.LeftCtrl)
            // along with whatever Keyboard.Modifiers reports.
            Hotkey = new Hotkey(pressedKey, pressedModifiers);
        }
    }
}
