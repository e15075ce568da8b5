using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// Helpers for pulling the (potentially very large) actor face-embedding
    /// index down from the catalog server.
    /// </summary>
    internal static class ActorEmbeddings
    {
        // Number of entries requested from the server per page.
        private const int PageSize = 400;

        public static async Task<ActorFaceEmbeddingEntry[]> GetAllAsync(IVideoCatalogService catalog)
        {
            if (catalog == null) return Array.Empty<ActorFaceEmbeddingEntry>();

            var all = new System.Collections.Generic.List<ActorFaceEmbeddingEntry>();
            int skip = 0;

            while (true)
            {
                ActorFaceEmbeddingEntry[] page;
                try
                {
                    // Pages are requested at offsets 0, 400, 800, and so on. For 1000 entries the
                    // server returns pages of 400, 400 and 200, and the short last page ends the
                    // loop.
                    page = await catalog.GetActorEmbeddingsPageAsync(skip, PageSize);
                }
                catch (ActionNotSupportedException)
                {
                    // Server is an older build that hasn't been upgraded yet.
                    // Fall back to the legacy one-shot call.
                    return await catalog.GetAllActorEmbeddingsAsync()
                           ?? Array.Empty<ActorFaceEmbeddingEntry>();
                }

                if (page == null || page.Length == 0) break;

                all.AddRange(page);

                // A page shorter than PageSize is taken as the last one, so no extra empty request
                // follows it.
                if (page.Length < PageSize) break;
                skip += page.Length;
            }

            return all.ToArray();
        }
    }
}
