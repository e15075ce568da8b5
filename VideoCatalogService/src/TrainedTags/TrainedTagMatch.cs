namespace VideoCatalogService.TrainedTags
{
    /// <summary>
    /// Result of matching an embedding against a trained tag.
    /// </summary>
    public class TrainedTagMatch
    {
        public long TrainedTagId { get; set; }
        public string Name { get; set; }
        public string ParentLabel { get; set; }
        public double Cosine { get; set; }
        public double Margin { get; set; }
        /// <summary>
        /// Null when no bounding box is attached to the match.
        /// </summary>
        public string? BoundingBoxJson { get; set; }
    }
}
