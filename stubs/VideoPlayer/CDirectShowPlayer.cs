// Stand-in for the native DirectShow player inside the C++/CLI VideoPlayer.dll (CDirectShowPlayer),
// which renders a video file into a child window. Nothing is decoded or drawn here: the player keeps
// what a transport needs, the position, the length, the rate and the volume, and the position
// advances with the clock while it runs. Times are in 100-ns units, as DirectShow's REFERENCE_TIME.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MetadataExtractor;
using MetadataExtractor.Formats.Avi;
using MetadataExtractor.Formats.QuickTime;

[StructLayout(LayoutKind.Sequential)]
public unsafe struct CDirectShowPlayer
{
	internal const int Stopped = 0;
	internal const int Paused = 1;
	internal const int Running = 2;

	internal long m_Duration;	// 0 when the length could not be read
	internal long m_Position;	// position at m_RunningSince
	internal long m_RunningSince;	// Stopwatch timestamp of the last start, seek or rate change
	internal float m_Rate;
	internal int m_Volume;
	internal int m_State;

	/// <summary>
	/// Opens a file into the window and makes it the player the Module1 commands go to; a player
	/// opened before is destroyed. Returns null when the file can't be opened. The window, flags
	/// and stretch mode only matter for rendering.
	/// </summary>
	public static CDirectShowPlayer* Open ( string path, IntPtr hwnd, int flags, int stretch )
	{
		if (string.IsNullOrEmpty(path) || !File.Exists(path))
		{
			return null;
		}
		Module1.Destroy();
		CDirectShowPlayer* player = (CDirectShowPlayer*) NativeMemory.AllocZeroed((nuint) sizeof(CDirectShowPlayer));
		player->m_Duration = ReadDuration(path).Ticks;
		player->m_Rate = 1.0f;
		player->m_Volume = 100;
		player->m_State = Stopped;
		Module1.s_Player = player;
		return player;
	}

	/// <summary>
	/// The file's length as its container states it (MP4/MOV and AVI); zero for other files.
	/// </summary>
	public static TimeSpan ReadDuration ( string path )
	{
		try
		{
			var directories = ImageMetadataReader.ReadMetadata(path);
			var movie = directories.OfType<QuickTimeMovieHeaderDirectory>().FirstOrDefault();
			if (movie != null && movie.GetObject(QuickTimeMovieHeaderDirectory.TagDuration) is TimeSpan length)
			{
				return length;
			}
			var avi = directories.OfType<AviDirectory>().FirstOrDefault();
			if (avi != null && TimeSpan.TryParse(avi.GetString(AviDirectory.TagDuration), out TimeSpan avi_length))
			{
				return avi_length;
			}
		}
		catch (Exception)
		{
		}
		return TimeSpan.Zero;
	}

	internal long GetPosition ()
	{
		long position = m_Position;
		if (m_State == Running)
		{
			double elapsed = (Stopwatch.GetTimestamp() - m_RunningSince) * (double) TimeSpan.TicksPerSecond / Stopwatch.Frequency;
			position += (long) (elapsed * m_Rate);
		}
		return Clamp(position);
	}

	/// <summary>
	/// Fixes the position reached so far as the new starting point of the running clock.
	/// </summary>
	internal void Rebase ( long position )
	{
		m_Position = Clamp(position);
		m_RunningSince = Stopwatch.GetTimestamp();
	}

	internal long Clamp ( long position )
	{
		if (position < 0)
		{
			return 0;
		}
		if (m_Duration > 0 && position > m_Duration)
		{
			return m_Duration;
		}
		return position;
	}
}
