// Stand-in for IVideoPlayer from the C++/CLI VideoPlayer.dll: the player as scripts and the folder
// tree see it. The client's CWpfVideoPlayer implements it.
public interface IVideoPlayer
{
	void PlayMovie ();
}
