// Stand-in for the MediaInfo .NET wrapper (namespace MediaInfoLib over MediaInfo.dll). The client
// uses only its StreamKind names, to say which stream a metadata field is read from
// (VideoScreen/IndexSettings.cs); the reading itself is done by the indexer service.
namespace MediaInfoLib
{
	public enum StreamKind
	{
		General,
		Video,
		Audio,
	}
}
