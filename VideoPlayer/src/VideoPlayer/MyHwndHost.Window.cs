// The other half of MyHwndHost, which the C++/CLI source kept apart: the hosted child window and
// opening a file in the native player (stand-in: CDirectShowPlayer in stubs/VideoPlayer).
using System;
using System.Runtime.InteropServices;

using System.Windows.Interop;

namespace VideoPlayer
{
	public partial class MyHwndHost
	{
		private const int WS_CHILD = 0x40000000;
		private const int WS_VISIBLE = 0x10000000;
		private const int WS_CLIPCHILDREN = 0x02000000;

		[DllImport("user32.dll", EntryPoint = "CreateWindowExW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CreateWindowEx ( int dwExStyle, string lpClassName, string lpWindowName, int dwStyle,
			int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam );

		/// <summary>
		/// Creates the child window the player renders into, at the size given to the constructor.
		/// </summary>
		protected override unsafe HandleRef BuildWindowCore ( HandleRef hwndParent )
		{
			IntPtr hwnd = CreateWindowEx(0, "static", "", WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN,
				0, 0, m_Width, m_Height, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			m_hwnd = (HWND__*) hwnd;
			return new HandleRef(this, hwnd);
		}

		/// <summary>
		/// Opens the file in the native player, rendering into this host's window. False when the
		/// file can't be opened; nothing is started here.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool Init ( string in_path, int flags, int stretch )
		{
			player = CDirectShowPlayer.Open(in_path, (IntPtr) m_hwnd, flags, stretch);
			GC.KeepAlive(this);
			return player != null;
		}
	}
}
