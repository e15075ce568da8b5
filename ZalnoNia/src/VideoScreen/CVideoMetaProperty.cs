namespace VideoScreen
{
    /// <summary>
    /// A metadata field read from a video file: which stream it comes from, its MediaInfo
    /// parameter name, and the extended property it is stored under in the catalog.
    /// </summary>
    public class CVideoMetaProperty
    {
        public CVideoMetaProperty(MediaInfoLib.StreamKind kind, string parameter, string property_name)
        {
            stream_kind = kind;
            Parameter = parameter;
            PropertyName = property_name;
        }

        public MediaInfoLib.StreamKind stream_kind;
        public string Parameter { get; set; }
        public string PropertyName { get; set; }
    }
}
