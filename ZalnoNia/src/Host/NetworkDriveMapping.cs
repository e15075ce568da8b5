/*
 * Holds two settable strings, Drive and UncRoot, with no validation or link between them.
 */
using System.Windows;

namespace Host
{
	public class NetworkDriveMapping
  {
    public string Drive { get; set; }
    public string UncRoot { get; set; }
  }
}
