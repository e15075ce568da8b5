/*
 * An immutable pair of a WPF Key and a set of ModifierKeys flags, which ToString renders as
 * readable shortcut text.
 */
using System.Text;
using System.Windows.Input;

namespace ZalnoNia
{
    public class Hotkey
    {
        public Key Key { get; }

        public ModifierKeys Modifiers { get; }

        /// <summary>
        /// Leaves Key as Key.None and Modifiers as ModifierKeys.None, which represents a cleared
        /// hotkey.
        /// </summary>
        public Hotkey()
        {
        }

        public Hotkey(Key key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public override string ToString()
        {
            var str = new StringBuilder();

            // Prefixes are always written in the order Ctrl, Shift, Alt, Win, so Control|Alt with
            // Key.S gives "Ctrl + Alt + S".
            if (Modifiers.HasFlag(ModifierKeys.Control))
                str.Append("Ctrl + ");
            if (Modifiers.HasFlag(ModifierKeys.Shift))
                str.Append("Shift + ");
            if (Modifiers.HasFlag(ModifierKeys.Alt))
                str.Append("Alt + ");
            if (Modifiers.HasFlag(ModifierKeys.Windows))
                str.Append("Win + ");

            str.Append(Key);

            return str.ToString();
        }
    }
}
