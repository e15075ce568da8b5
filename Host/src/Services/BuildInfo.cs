/*
 * Lazily reports product version, build date and build channel, resolving all three together under
 * a lock on first access to any property. Version and date come from ZalnoNia.exe beside the host
 * when it exists; the channel comes from an uninstall registry entry, checked in the 32-bit and
 * then the 64-bit view. Every read catches exceptions and falls back to "unknown" or null, so the
 * properties do not throw.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace Host.Services;

public static class BuildInfo
{
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Fast ZalnoNia";

    private static readonly object m_Lock = new();
    private static bool m_Resolved;

    private static string? m_ProductVersion;
    private static string? m_BuildChannel;
    private static DateTime? m_BuildDate;

    public static string ProductVersion {
        get {
            Resolve();
            // Resolve always assigns a non-null string here, which the null-forgiving operator
            // relies on.
            return m_ProductVersion!;
        }
    }

    public static string BuildChannel {
        get {
            Resolve();
            return m_BuildChannel!;
        }
    }

    public static DateTime? BuildDate {
        get {
            Resolve();
            return m_BuildDate;
        }
    }

    private static void Resolve()
    {
        lock (m_Lock) {
            if (m_Resolved)
                return;

            // Set before the reads, so resolution runs at most once and fallback values are cached
            // like real ones.
            m_Resolved = true;

            string? clientExe = null;
            try {
                clientExe = Path.Combine(AppContext.BaseDirectory, "ZalnoNia.exe");
                // A missing executable yields version "unknown", a null date, and a channel lookup
                // that treats the layout as not installed.
                if (!File.Exists(clientExe))
                    clientExe = null;
            }
            catch (Exception) {
            }

            m_ProductVersion = ReadProductVersion(clientExe);
            m_BuildDate = ReadBuildDate(clientExe);
            m_BuildChannel = ReadBuildChannel(installedLayout: clientExe != null);
        }
    }

    private static string ReadProductVersion(string? clientExe)
    {
        if (clientExe == null)
            return "unknown";

        try {
            string? fileVersion = FileVersionInfo.GetVersionInfo(clientExe).FileVersion;
            return string.IsNullOrWhiteSpace(fileVersion) ? "unknown" : fileVersion.Trim();
        }
        catch (Exception) {
            return "unknown";
        }
    }

    private static DateTime? ReadBuildDate(string? clientExe)
    {
        if (clientExe == null)
            return null;

        try {
            // The executable's last write time, in UTC, serves as the build date.
            return File.GetLastWriteTimeUtc(clientExe);
        }
        catch (Exception) {
            return null;
        }
    }

    private static string ReadBuildChannel(bool installedLayout)
    {
        try {
            bool foundRegistryEntry = false;
            foreach (RegistryView view in new[] { RegistryView.Registry32, RegistryView.Registry64 }) {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                using var key = baseKey?.OpenSubKey(UninstallKey);
                if (key == null)
                    continue;

                foundRegistryEntry = true;

                if (key.GetValue("BuildChannel") is string channel && !string.IsNullOrWhiteSpace(channel))
                    return channel.Trim().ToLowerInvariant();
            }

            // The key exists but carries no usable BuildChannel value.
            if (foundRegistryEntry)
                return "unknown";

            // With no registry key, "development" is returned only when the executable is also
            // absent.
            return installedLayout ? "unknown" : "development";
        }
        catch (Exception) {
            return "unknown";
        }
    }
}
