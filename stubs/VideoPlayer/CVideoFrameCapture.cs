// Stand-in for CVideoFrameCapture from the C++/CLI VideoPlayer.dll, which samples frames from a video
// through DirectShow and hands them to imgcap2.dll's callbacks. There is no decoder here: a capture
// delivers no frames; the length is the one the file's container states.
public class CVideoFrameCapture
{
	private string m_VideoPath;

	public void AddVideo ( string video_path )
	{
		m_VideoPath = video_path;
	}

	public void SetSampleInterval ( double sample_start, double sample_time, int least, int most )
	{
	}

	public void SetDebugFolder ( string folder )
	{
	}

	public void UseDefaultDirectShow ( bool use_merit )
	{
	}

	public void SetLAVCodecPath ( string splitter_path, string decoder_path )
	{
	}

	public void BeginCapture ()
	{
	}

	/// <summary>
	/// In seconds.
	/// </summary>
	public double GetMovieLength ()
	{
		return m_VideoPath != null ? CDirectShowPlayer.ReadDuration(m_VideoPath).TotalSeconds : 0.0;
	}

	public void Abort ()
	{
	}
}
