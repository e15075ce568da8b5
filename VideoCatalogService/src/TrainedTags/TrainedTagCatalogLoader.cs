/*
 * Builds trained-tag definitions from the catalog rows, attaches decoded example embeddings, hands
 * the full list to the service and returns how many tags are usable. Disabled tags are still
 * passed on, with empty example lists.
 */
using System.Collections.Generic;
using VideoCatalogService;
using VideoCatalogService.TrainedTags;

namespace VideoCatalogService.TrainedTags
{
    /// <summary>
    /// Loads trained tags and their examples from the catalog into the service.
    /// </summary>
    public static class TrainedTagCatalogLoader
    {
        public static int LoadFromCatalog(VideoCatalog catalog, TrainedTagService service)
        {
            var definitions = new List<TrainedTagDefinition>();
            foreach (var (id, name, parent, enabled, cosine, margin, modelId, exampleCount) in catalog.GetTrainedTags())
            {
                var def = new TrainedTagDefinition
                {
                    Id = id,
                    Name = name,
                    ParentLabel = parent,
                    Enabled = enabled,
                    CosineThreshold = cosine,
                    MarginThreshold = margin,
                    ModelId = modelId
                };
                // Examples are fetched only for enabled tags that report at least one example.
                // Every other definition keeps an empty embedding list.
                if (enabled && exampleCount > 0)
                {
                    foreach (var (_, embBytes, _, _, _) in catalog.GetTrainedTagExamples(id))
                    {
                        var emb = service.EmbeddingFromBytes(embBytes);
                        // Bytes that decode to null are dropped, so a tag can end with fewer
                        // embeddings than its reported count, even none.
                        if (emb != null) def.ExampleEmbeddings.Add(emb);
                    }
                }
                definitions.Add(def);
            }
            service.SetTrainedTags(definitions);
            // A tag counts only if it is enabled and has at least one decoded embedding. For
            // example, a tag with an example count of 3 whose bytes all fail to decode is not
            // counted.
            int activeCount = 0;
            foreach (var d in definitions)
                if (d.Enabled && d.ExampleEmbeddings.Count > 0) activeCount++;
            return activeCount;
        }
    }
}
