/*
 * Opaque four-byte native type whose pointer holds the host's window handle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HWND__
{
	private int value;
}
