using System;
using System.Diagnostics;

namespace FVCWindowsService
{
    /// <summary>
    /// Opens the server's port in the Windows firewall. Elsewhere there is no Windows firewall, so
    /// nothing is changed.
    /// </summary>
    public static class FirewallUtils
    {
        /// <summary>
        /// Adds an inbound TCP allow rule named ruleName for port; throws when netsh fails.
        /// </summary>
        public static void OpenPort(int port, string ruleName)
        {
            if (!OperatingSystem.IsWindows())
            {
                Console.WriteLine($"No Windows firewall here: port {port} left as it is.");
                return;
            }

            var startInfo = new ProcessStartInfo("netsh",
                $"advfirewall firewall add rule name=\"{ruleName}\" dir=in action=allow protocol=TCP localport={port}")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using var process = Process.Start(startInfo);
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidOperationException($"netsh exited with code {process.ExitCode}");
        }
    }
}
