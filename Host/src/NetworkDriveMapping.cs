/*
 * Settable pair of a drive and its UNC root; both may be null.
 */
namespace Host
{
    public class NetworkDriveMapping
    {
        public string? Drive { get; set; }
        public string? UncRoot { get; set; }
    }
}
