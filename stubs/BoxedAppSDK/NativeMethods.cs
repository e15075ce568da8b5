// Stand-in for BoxedApp SDK's .NET declarations (BoxedAppSDK.NativeMethods over the native
// BoxedApp library), which the client uses to show an encrypted video to the native capture as a
// virtual file. The native library is not here: nothing is set up, and no virtual file is made
// (the create call fails as CreateFile does, with INVALID_HANDLE_VALUE).
using System;
using System.Runtime.InteropServices.ComTypes;

namespace BoxedAppSDK
{
	public static class NativeMethods
	{
		[Flags]
		public enum EFileAccess : uint
		{
			GenericRead = 0x80000000,
		}

		[Flags]
		public enum EFileShare : uint
		{
			Read = 0x00000001,
		}

		public enum ECreationDisposition : uint
		{
			New = 1,
		}

		[Flags]
		public enum EFileAttributes : uint
		{
			Normal = 0x00000080,
		}

		public static void BoxedAppSDK_SetContext ( string context )
		{
		}

		public static void BoxedAppSDK_Init ()
		{
		}

		public static void BoxedAppSDK_Exit ()
		{
		}

		public static IntPtr BoxedAppSDK_CreateVirtualFileBasedOnIStream ( string file_name, EFileAccess access, EFileShare share,
			IntPtr security_attributes, ECreationDisposition creation_disposition, EFileAttributes flags_and_attributes,
			IntPtr template_file, IStream stream )
		{
			return new IntPtr(-1);
		}
	}
}
