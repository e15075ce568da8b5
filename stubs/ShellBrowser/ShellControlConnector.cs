// Stand-in for ShellBrowser's ShellControlConnector: keeps the shell controls it connects on one
// folder. When one control goes to a folder (set in code or chosen by the user), the others show
// that folder too.
using System.Collections.Generic;

namespace Jam.Shell
{
    internal interface IShellControl
    {
        void ShowFolder(string path);
    }

    public class ShellControlConnector
    {
        readonly List<IShellControl> m_Controls = new List<IShellControl>();

        internal void Add(IShellControl control)
        {
            if (!m_Controls.Contains(control))
                m_Controls.Add(control);
        }

        internal void Remove(IShellControl control)
        {
            m_Controls.Remove(control);
        }

        internal void Navigate(string path, IShellControl source)
        {
            foreach (IShellControl control in m_Controls.ToArray())
            {
                if (control != source)
                    control.ShowFolder(path);
            }
        }
    }
}
