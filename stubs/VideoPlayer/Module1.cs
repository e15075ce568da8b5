// Stand-in for the native entry points of the C++/CLI VideoPlayer.dll that MyHwndHost calls. In the
// original they queue commands for the player thread; here each one acts at once on the player
// CDirectShowPlayer.Open made current. With no player open they do nothing and read zero.
using System;
using System.Runtime.InteropServices;

public static unsafe class Module1
{
	internal static CDirectShowPlayer* s_Player;

	public static void InitCommandBuffer ()
	{
	}

	public static void CloseCommandBuffer ()
	{
	}

	public static void Start ()
	{
		if (s_Player == null || s_Player->m_State == CDirectShowPlayer.Running)
		{
			return;
		}
		s_Player->Rebase(s_Player->m_Position);
		s_Player->m_State = CDirectShowPlayer.Running;
	}

	/// <summary>
	/// Stops and rewinds to the start.
	/// </summary>
	public static void Stop ()
	{
		if (s_Player == null)
		{
			return;
		}
		s_Player->m_State = CDirectShowPlayer.Stopped;
		s_Player->Rebase(0);
	}

	public static void Pause ()
	{
		if (s_Player == null)
		{
			return;
		}
		s_Player->Rebase(s_Player->GetPosition());
		s_Player->m_State = CDirectShowPlayer.Paused;
	}

	public static void Destroy ()
	{
		if (s_Player == null)
		{
			return;
		}
		NativeMemory.Free(s_Player);
		s_Player = null;
	}

	/// <summary>
	/// Only the rendering changes; the player's state stays as it is.
	/// </summary>
	public static void SetFullscreen ()
	{
	}

	public static void SetVolume ( int volume )
	{
		if (s_Player != null)
		{
			s_Player->m_Volume = volume;
		}
	}

	public static void SetPlaybackRate ( float rate )
	{
		if (s_Player == null || rate <= 0.0f)
		{
			return;
		}
		s_Player->Rebase(s_Player->GetPosition());
		s_Player->m_Rate = rate;
	}

	public static float GetPlaybackRate ()
	{
		return s_Player != null ? s_Player->m_Rate : 1.0f;
	}

	/// <summary>
	/// Seeks are clamped to the file's length; a paused or stopped player stays where it is put.
	/// </summary>
	public static void Seek ( long offset_time )
	{
		if (s_Player != null)
		{
			s_Player->Rebase(offset_time);
		}
	}

	/// <summary>
	/// The original drops all but the last of several queued seeks; one seek at a time lands here.
	/// </summary>
	public static void SeekCoalesced ( long offset_time )
	{
		Seek(offset_time);
	}

	/// <summary>
	/// The original seeks to the nearest key frame for speed while scrubbing.
	/// </summary>
	public static void SeekScrub ( long offset_time )
	{
		Seek(offset_time);
	}

	public static long GetPosition ()
	{
		return s_Player != null ? s_Player->GetPosition() : 0;
	}

	public static long GetDuration ()
	{
		return s_Player != null ? s_Player->m_Duration : 0;
	}

	/// <summary>
	/// Only the rendering changes.
	/// </summary>
	public static void AddSetWindowSize ( int width, int height )
	{
	}
}
