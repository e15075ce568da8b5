using System.Collections.Generic;
using System.Threading.Tasks;
using VideoCatalogService.TrainedTags;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// Loads the catalog's trained tags and their examples through the catalog service into the
    /// local trained-tag service (the client-side twin of TrainedTagCatalogLoader).
    /// </summary>
    public static class TrainedTagProxyLoader
    {
        /// <summary>Returns the number of enabled tags that got at least one embedding.</summary>
        public static async Task<int> LoadAsync(IVideoCatalogService catalog, ITrainedTagService service)
        {
            var definitions = new List<TrainedTagDefinition>();
            // A null reply counts as no tags. SetTrainedTags is still called with the empty list.
            TrainedTagDTO[] tags = await catalog.GetTrainedTagsAsync() ?? new TrainedTagDTO[0];
            foreach (TrainedTagDTO tag in tags)
            {
                var def = new TrainedTagDefinition
                {
                    Id = tag.ID,
                    Name = tag.Name,
                    ParentLabel = tag.ParentLabel,
                    Enabled = tag.Enabled,
                    CosineThreshold = tag.CosineThreshold,
                    MarginThreshold = tag.MarginThreshold,
                    ModelId = tag.ModelId
                };
                // Examples are fetched only for enabled tags that report some. Disabled tags are
                // still passed on, with no embeddings.
                if (tag.Enabled && tag.ExampleCount > 0)
                {
                    TrainedTagExampleDTO[] examples = await catalog.GetTrainedTagExamplesAsync(tag.ID) ?? new TrainedTagExampleDTO[0];
                    foreach (TrainedTagExampleDTO example in examples)
                    {
                        var emb = service.EmbeddingFromBytes(example.Embedding);
                        // Examples whose bytes give no embedding are skipped, so a tag can end up
                        // with fewer embeddings than ExampleCount.
                        if (emb != null) def.ExampleEmbeddings.Add(emb);
                    }
                }
                definitions.Add(def);
            }
            service.SetTrainedTags(definitions);
            // A tag counts as active only if it is enabled and kept at least one embedding,
            // matching the summary's return value.
            int active_count = 0;
            foreach (var d in definitions)
                if (d.Enabled && d.ExampleEmbeddings.Count > 0) active_count++;
            return active_count;
        }
    }
}
