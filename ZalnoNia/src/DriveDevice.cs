using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ZalnoNia
{
  // Whether two paths live on the same physical drive.
  //
  // Two drive letters can be the same disk (partitions of it), so compare which DEVICE they are on
  // rather than the letter -- but the letter is handled first, which also covers shares, substituted
  // drives (SUBST) and anything else without a device of its own.
  internal static class DriveDevice
  {
    private const uint IOCTL_STORAGE_GET_DEVICE_NUMBER = 0x002D1080;
    private const uint FILE_SHARE_READ = 0x00000001;
    private const uint FILE_SHARE_WRITE = 0x00000002;
    private const uint OPEN_EXISTING = 3;

    [StructLayout(LayoutKind.Sequential)]
    private struct STORAGE_DEVICE_NUMBER
    {
      public uint DeviceType;
      public uint DeviceNumber;
      public uint PartitionNumber;
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern SafeFileHandle CreateFile(string name, uint access, uint share,
                                                    IntPtr security, uint disposition, uint flags,
                                                    IntPtr template);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DeviceIoControl(SafeFileHandle device, uint code,
                                               IntPtr in_buffer, uint in_size,
                                               out STORAGE_DEVICE_NUMBER out_buffer, uint out_size,
                                               out uint returned, IntPtr overlapped);

    public static bool IsSameDevice(string path_a, string path_b)
    {
      try
      {
        // Full paths are resolved first so relative paths compare by the drive they really lie on.
        string root_a = Path.GetPathRoot(Path.GetFullPath(path_a));
        string root_b = Path.GetPathRoot(Path.GetFullPath(path_b));
        // A path without a root cannot be matched to any device, so it counts as a different
        // drive.
        if (string.IsNullOrEmpty(root_a) || string.IsNullOrEmpty(root_b))
          return false;

        // Roots are compared without a trailing backslash, so "C:" and "C:\" count as the same.
        if (string.Equals(root_a.TrimEnd('\\'), root_b.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
          return true;

        STORAGE_DEVICE_NUMBER device_a, device_b;
        // Both lookups must succeed; if either drive has no device number the answer is false,
        // never a guess.
        if (TryGetDeviceNumber(root_a, out device_a) && TryGetDeviceNumber(root_b, out device_b))
          return device_a.DeviceType == device_b.DeviceType &&
                 device_a.DeviceNumber == device_b.DeviceNumber;

        return false;
      }
      catch
      {
        // Any failure, such as an invalid path, counts as different devices.
        return false;
      }
    }

    private static bool TryGetDeviceNumber(string root, out STORAGE_DEVICE_NUMBER number)
    {
      number = new STORAGE_DEVICE_NUMBER();
      // Only drive-letter roots can be opened as a device; UNC roots return false here.
      if (root.Length < 2 || root[1] != ':')
        return false;

      // "\\.\C:" on the root ITSELF, not "\\.\C:\" -- the latter opens a FILE on the drive, not the
      // device behind it, and the ioctl is then refused outright
      using (SafeFileHandle device = CreateFile(@"\\.\" + root.Substring(0, 2), 0, FILE_SHARE_READ | FILE_SHARE_WRITE,
                                                IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero))
      {
        if (device.IsInvalid)
          return false;

        uint returned;
        return DeviceIoControl(device, IOCTL_STORAGE_GET_DEVICE_NUMBER, IntPtr.Zero, 0,
                               out number, (uint)Marshal.SizeOf(typeof(STORAGE_DEVICE_NUMBER)),
                               out returned, IntPtr.Zero);
      }
    }
  }
}
