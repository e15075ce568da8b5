using System.Collections.Generic;

namespace VideoCatalogService.TrainedTags
{
    /// <summary>
    /// Definition of a trained tag: name, parent, enabled, thresholds, and example embeddings.
    /// </summary>
    public class TrainedTagDefinition
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string ParentLabel { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Null means no cosine threshold is stored for this tag.
        /// </summary>
        public double? CosineThreshold { get; set; }
        public double? MarginThreshold { get; set; }
        public string? ModelId { get; set; }
        /// <summary>Embeddings of the tag's examples.</summary>
        public List<float[]> ExampleEmbeddings { get; } = new List<float[]>();
    }
}
