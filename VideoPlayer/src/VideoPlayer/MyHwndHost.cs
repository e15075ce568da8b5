/*
 * Wraps a native video player in a WPF HwndHost. The constructor initializes a command buffer, and
 * the public methods forward play, pause, seek, volume, rate, fullscreen and window-size requests
 * to static Module1 calls. Most of them end with GC.KeepAlive(this), so the host stays reachable
 * until the native call returns. Dispose closes the command buffer before base disposal, and
 * DestroyWindowCore is left empty.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Permissions;

using System.Windows;
using System.Windows.Interop;

namespace VideoPlayer
{
	// Hosting the VideoPlayer as a WPF child window

	// See: https://learn.microsoft.com/en-us/dotnet/desktop/wpf/advanced/walkthrough-hosting-an-hwnd-in-wpf?view=netframeworkdesktop-4.8
	public partial class MyHwndHost : HwndHost
	{
		public unsafe MyHwndHost ( int width, int height )
		{
			bool flag = default;
			// If InitCommandBuffer throws, flag stays false and the finally block disposes the
			// base host, so the half-built instance is released.
			try
			{
				Module1.InitCommandBuffer();

				m_Width = width;
				m_Height = height;

				// The handle starts null because no window exists yet.
				m_hwnd = (HWND__*) 0;

				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		private void Cleanup ()
		{
			Module1.CloseCommandBuffer();
			GC.KeepAlive(this);
		}

		public virtual void Shutdown ()
		{
			// Playback is stopped before the player is destroyed.
			Module1.Stop();
			Module1.Destroy();
			GC.KeepAlive(this);
		}

		public virtual void Destroy ()
		{
			Module1.Destroy();
			GC.KeepAlive(this);
		}

		public virtual void SetFullscreen ()
		{
			Module1.SetFullscreen();
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Play ( string in_path, int flags, int stretch )
		{
			bool result;
			// When Init fails, Start is not called and the method returns false.
			if (!Init(in_path, flags, stretch))
			{
				result = false;
			}
			else
			{
				Module1.Start();
				GC.KeepAlive(this);
				result = true;
			}
			return result;
		}

		public virtual void Stop ()
		{
			Module1.Stop();
			GC.KeepAlive(this);
		}

		public virtual void Pause ()
		{
			Module1.Pause();
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Start ()
		{
			Module1.Start();
			GC.KeepAlive(this);
			// Returns true unconditionally, since Module1.Start reports no status here.
			bool result = true;
			return result;
		}

		public virtual void SetVolume ( int volume )
		{
			Module1.SetVolume(volume);
			GC.KeepAlive(this);
		}

		public virtual void SetPlaybackRate ( float speed_factor )
		{
			Module1.SetPlaybackRate(speed_factor);
			GC.KeepAlive(this);
		}

		public virtual float GetPlaybackRate ()
		{
			float result;
			float num = Module1.GetPlaybackRate();
			GC.KeepAlive(this);
			result = num;
			return result;
		}

		public virtual void Seek ( long offset_time )
		{
			Module1.Seek(offset_time);
			GC.KeepAlive(this);
		}

		public virtual void SeekCoalesced ( long offset_time )
		{
			Module1.SeekCoalesced(offset_time);
			GC.KeepAlive(this);
		}

		public virtual void SeekScrub ( long offset_time )
		{
			Module1.SeekScrub(offset_time);
			GC.KeepAlive(this);
		}

		public long GetPosition ()
		{
			// The position is read first, then the host is kept alive past the native call.
			long num = Module1.GetPosition();
			GC.KeepAlive(this);
			long result = num;
			return result;
		}

		public long GetDuration ()
		{
			long num = Module1.GetDuration();
			GC.KeepAlive(this);
			long result = num;
			return result;
		}

		public virtual void SetWindowSize ( int width, int height )
		{
			Module1.AddSetWindowSize(width, height);
			GC.KeepAlive(this);
		}

		// Must override this to prevent the hosted window from being destroyed by the host
		protected override void DestroyWindowCore ( HandleRef hwnd )
		{
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose ( [MarshalAs(UnmanagedType.U1)] bool fDisposing )
		{
			if (fDisposing)
			{
				// Cleanup runs inside try, so the base host is still disposed if closing the
				// command buffer throws.
				try
				{
					Cleanup();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				// On finalization the command buffer is not closed; only the base disposal runs.
				base.Dispose(fDisposing);
			}
		}

		private unsafe HWND__* m_hwnd;

		private int m_Width;

		private int m_Height;

		private unsafe CDirectShowPlayer* player;
	}
}
