/*
 * Serves actor records from the video catalog over HTTP under api/v1/actors: searching and
 * listing, single lookup, portrait bytes, tags, companion images, face embeddings, and the write
 * operations. Every action first gets the catalog through the base class's GetCatalog and answers
 * 503 when it is null. Write actions check CanWrite before that and answer 403. Catalog calls run
 * inside a try block whose catch turns any exception into a 500 with a fixed message, so exception
 * details are not returned. Results are wrapped in ApiResponse or ApiResult envelopes, and null
 * list results from the catalog become empty arrays.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using VideoCatalogService;

namespace Host.Controllers
{
    [ApiController]
    [Route("api/v1/actors")]
    public class ActorsController : BaseApiController
    {
        /// <summary>
        /// Chooses one of two paths. A non-empty Search string goes to SearchActorsFromString.
        /// Otherwise the Tags, FirstName and LastName filters go to GetActors. A null request is
        /// handled through the null-conditional reads and behaves like an empty one.
        /// </summary>
        [HttpGet]
        public ActionResult<Models.ApiResponse<Actor[]>> SearchActors([FromQuery] Models.ActorSearchRequest request)
        {
            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResponse<Actor[]>.Fail("Catalog not available"));

            try
            {
                Actor[]? actors;
                // Defaults to true when no value is available, so image data is left out unless
                // the caller explicitly sends false.
                var skipImage = request?.SkipImageData ?? true;

                if (!string.IsNullOrEmpty(request?.Search))
                {
                    // On this path Tags, FirstName and LastName are ignored; only the free-text
                    // search applies.
                    actors = catalog.SearchActorsFromString(request.Search);
                    if (skipImage && actors != null)
                    {
                        // SearchActorsFromString takes no skip-image argument, so images are
                        // cleared on the returned objects before serialization instead.
                        foreach (var a in actors) a.Image = null;
                    }
                }
                else
                {
                    string[]? tags = null;
                    if (!string.IsNullOrEmpty(request?.Tags))
                    {
                        // Example: "drama, comedy" becomes ["drama", "comedy"], and "a,,b" becomes
                        // ["a", "b"] because empty segments are dropped. Dropping happens before
                        // trimming, so a segment of only spaces such as "a, ,b" survives as an
                        // empty string.
                        tags = request.Tags.Split(',', StringSplitOptions.RemoveEmptyEntries)
                                          .Select(t => t.Trim())
                                          .ToArray();
                    }
                    // tags stays null when no Tags were sent; skipImage is passed through so the
                    // catalog itself can omit image data.
                    actors = catalog.GetActors(tags, request?.FirstName, request?.LastName, skipImage);
                }

                // Limit is nullable, and a lifted comparison with null is false, so a null, zero
                // or negative limit returns the full list with no total. Example: 120 matches with
                // Limit 20 returns 20 actors plus a total of 120, so the client knows how many
                // matched in all.
                if (request?.Limit > 0 && actors != null)
                {
                    var total = actors.Length;
                    actors = actors.Take(request.Limit.Value).ToArray();
                    return Ok(Models.ApiResponse<Actor[]>.Ok(actors, total));
                }

                // Without a limit the envelope carries no separate total, and a null result is
                // sent as an empty array.
                return Ok(Models.ApiResponse<Actor[]>.Ok(actors ?? Array.Empty<Actor>()));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResponse<Actor[]>.Fail("Error searching actors"));
            }
        }

        /// <summary>
        /// Lists every actor with no filters, using the same limit-and-total handling as
        /// SearchActors.
        /// </summary>
        [HttpGet("all")]
        public ActionResult<Models.ApiResponse<Actor[]>> GetAllActors([FromQuery] bool skipImageData = true, [FromQuery] int? limit = null)
        {
            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResponse<Actor[]>.Fail("Catalog not available"));

            try
            {
                var actors = catalog.GetActors(null, null, null, skipImageData);
                // When limit is null this comparison is false, so the whole array is returned.
                if (limit > 0 && actors != null)
                {
                    return Ok(Models.ApiResponse<Actor[]>.Ok(actors.Take(limit.Value).ToArray(), actors.Length));
                }
                return Ok(Models.ApiResponse<Actor[]>.Ok(actors ?? Array.Empty<Actor>()));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResponse<Actor[]>.Fail("Error retrieving actors"));
            }
        }

        /// <summary>
        /// An actor whose ID is 0 is treated as missing, just like a null result, and both give
        /// 404.
        /// </summary>
        [HttpGet("{id}")]
        public ActionResult<Models.ApiResponse<Actor>> GetActor(int id)
        {
            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResponse<Actor>.Fail("Catalog not available"));

            try
            {
                var actor = catalog.GetActor(id);
                if (actor == null || actor.ID == 0)
                    return NotFound(Models.ApiResponse<Actor>.Fail("Actor not found"));

                return Ok(Models.ApiResponse<Actor>.Ok(actor));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResponse<Actor>.Fail("Error retrieving actor"));
            }
        }

        /// <summary>
        /// Returns the raw image bytes rather than a JSON envelope, and its error bodies are plain
        /// strings. The content type is always declared as image/jpeg, whatever bytes are stored.
        /// </summary>
        [HttpGet("{id}/portrait")]
        public ActionResult GetActorPortrait(int id)
        {
            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, "Catalog not available");

            try
            {
                var image = catalog.GetActorPortrait(id);
                // An empty byte array counts as no portrait, the same as null.
                if (image == null || image.Length == 0)
                    return NotFound("Portrait not found");

                return File(image, "image/jpeg");
            }
            catch (Exception)
            {
                return StatusCode(500, "Error retrieving portrait");
            }
        }

        /// <summary>
        /// There is no existence check for the actor. An unknown id yields 200 with whatever the
        /// catalog returns, or an empty array when that is null.
        /// </summary>
        [HttpGet("{id}/tags")]
        public ActionResult<Models.ApiResponse<TagInstance[]>> GetActorTags(int id)
        {
            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResponse<TagInstance[]>.Fail("Catalog not available"));

            try
            {
                var tags = catalog.GetActorTags(id);
                return Ok(Models.ApiResponse<TagInstance[]>.Ok(tags ?? Array.Empty<TagInstance>()));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResponse<TagInstance[]>.Fail("Error retrieving tags"));
            }
        }

        /// <summary>
        /// Like GetActorTags, this performs no existence check; a null result from the catalog
        /// becomes an empty array.
        /// </summary>
        [HttpGet("{id}/images")]
        public ActionResult<Models.ApiResponse<ActorCompanionImage[]>> GetActorImages(int id)
        {
            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResponse<ActorCompanionImage[]>.Fail("Catalog not available"));

            try
            {
                var images = catalog.GetActorCompanionImages(id);
                return Ok(Models.ApiResponse<ActorCompanionImage[]>.Ok(images ?? Array.Empty<ActorCompanionImage>()));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResponse<ActorCompanionImage[]>.Fail("Error retrieving images"));
            }
        }

        /// <summary>
        /// Checks run in this order: role, then body validation, then catalog availability. Only
        /// FirstName is required, and the other optional text fields are stored as empty strings
        /// instead of null.
        /// </summary>
        [HttpPost]
        public ActionResult<Models.ApiResponse<Actor>> CreateActor([FromBody] Models.CreateActorRequest request)
        {
            if (!CanWrite())
                return StatusCode(403, Models.ApiResponse<Actor>.Fail("Editor or Admin role required"));

            if (request == null || string.IsNullOrEmpty(request.FirstName))
                return BadRequest(Models.ApiResponse<Actor>.Fail("FirstName is required"));

            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResponse<Actor>.Fail("Catalog not available"));

            try
            {
                var actor = new Actor
                {
                    FirstName = request.FirstName,
                    LastName = request.LastName ?? "",
                    Bio = request.Bio ?? "",
                    Link = request.Link ?? "",
                };
                // A positive id means the insert succeeded. The actor is then read back by that id
                // so the response shows the stored record.
                var id = catalog.AddActorToDB(actor);
                if (id > 0)
                {
                    var created = catalog.GetActor(id);
                    return Ok(Models.ApiResponse<Actor>.Ok(created!));
                }
                // Reached when AddActorToDB returns zero or a negative id.
                return StatusCode(500, Models.ApiResponse<Actor>.Fail("Failed to create actor"));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResponse<Actor>.Fail("Error creating actor"));
            }
        }

        /// <summary>
        /// Performs a partial update. The current actor is loaded, and only the fields sent as
        /// non-empty strings are overwritten. Because of that, this endpoint cannot clear a field
        /// to empty.
        /// </summary>
        [HttpPut("{id}")]
        public ActionResult<Models.ApiResult> UpdateActor(int id, [FromBody] Models.UpdateActorRequest request)
        {
            if (!CanWrite())
                return StatusCode(403, Models.ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResult.Fail("Catalog not available"));

            try
            {
                var actor = catalog.GetActor(id);
                if (actor == null || actor.ID == 0)
                    return NotFound(Models.ApiResult.Fail("Actor not found"));

                if (!string.IsNullOrEmpty(request.FirstName)) actor.FirstName = request.FirstName;
                if (!string.IsNullOrEmpty(request.LastName)) actor.LastName = request.LastName;
                if (!string.IsNullOrEmpty(request.Bio)) actor.Bio = request.Bio;
                if (!string.IsNullOrEmpty(request.Link)) actor.Link = request.Link;

                // The whole merged actor object is written back, not just the changed fields.
                catalog.UpdateActor(actor);
                return Ok(Models.ApiResult.Ok("Actor updated"));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResult.Fail("Error updating actor"));
            }
        }

        /// <summary>
        /// Does not check that the actor exists first; success is reported whenever the catalog
        /// call does not throw.
        /// </summary>
        [HttpDelete("{id}")]
        public ActionResult<Models.ApiResult> DeleteActor(int id)
        {
            if (!CanWrite())
                return StatusCode(403, Models.ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResult.Fail("Catalog not available"));

            try
            {
                catalog.DeleteActor(id);
                return Ok(Models.ApiResult.Ok("Actor deleted"));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResult.Fail("Error deleting actor"));
            }
        }

        [HttpPost("{id}/tags")]
        public ActionResult<Models.ApiResult> TagActor(int id, [FromBody] Models.TagActorRequest request)
        {
            if (!CanWrite())
                return StatusCode(403, Models.ApiResult.Fail("Editor or Admin role required"));

            // Tags is passed to the catalog as one raw string, without the comma splitting that
            // SearchActors applies.
            if (request == null || string.IsNullOrEmpty(request.Tags))
                return BadRequest(Models.ApiResult.Fail("Tags are required"));

            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResult.Fail("Catalog not available"));

            try
            {
                catalog.TagActor(id, request.Tags);
                return Ok(Models.ApiResult.Ok("Actor tagged"));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResult.Fail("Error tagging actor"));
            }
        }

        [HttpDelete("{id}/tags/{tagInstanceId}")]
        public ActionResult<Models.ApiResult> RemoveActorTag(int id, long tagInstanceId)
        {
            if (!CanWrite())
                return StatusCode(403, Models.ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResult.Fail("Catalog not available"));

            try
            {
                // Only tagInstanceId (the actor's TaggedActors row) identifies the tag to remove. The
                // actor id from the route is not passed to the catalog.
                catalog.DeleteTaggedActors(tagInstanceId);
                return Ok(Models.ApiResult.Ok("Tag removed from actor"));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResult.Fail("Error removing tag"));
            }
        }

        /// <summary>
        /// As with tag removal, only imageId identifies the row. The actor id from the route is not
        /// passed to the catalog.
        /// </summary>
        [HttpDelete("{id}/images/{imageId}")]
        public ActionResult<Models.ApiResult> RemoveActorCompanionImage(int id, long imageId)
        {
            if (!CanWrite())
                return StatusCode(403, Models.ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResult.Fail("Catalog not available"));

            try
            {
                catalog.RemoveActorCompanionImage(imageId);
                return Ok(Models.ApiResult.Ok("Companion image removed"));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResult.Fail("Error removing companion image"));
            }
        }

        /// <summary>
        /// The embedding is returned inside the JSON envelope; standard .NET JSON serializers write
        /// a byte array as a base64 string.
        /// </summary>
        [HttpGet("{id}/embedding")]
        public ActionResult<Models.ApiResponse<byte[]>> GetActorEmbedding(int id)
        {
            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResponse<byte[]>.Fail("Catalog not available"));

            try
            {
                var embedding = catalog.GetActorFaceEmbedding(id);
                if (embedding == null || embedding.Length == 0)
                    return NotFound(Models.ApiResponse<byte[]>.Fail("Embedding not found"));

                return Ok(Models.ApiResponse<byte[]>.Ok(embedding));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResponse<byte[]>.Fail("Error retrieving embedding"));
            }
        }

        [HttpPut("{id}/embedding")]
        public ActionResult<Models.ApiResult> SaveActorEmbedding(int id, [FromBody] Models.SaveEmbeddingRequest request)
        {
            if (!CanWrite())
                return StatusCode(403, Models.ApiResult.Fail("Editor or Admin role required"));

            // A missing or zero-length embedding is rejected with 400 before the catalog is even
            // requested.
            if (request == null || request.EmbeddingData == null || request.EmbeddingData.Length == 0)
                return BadRequest(Models.ApiResult.Fail("EmbeddingData is required"));

            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResult.Fail("Catalog not available"));

            try
            {
                string faceHash;
                using (var sha = System.Security.Cryptography.SHA256.Create())
                {
                    // Takes the SHA-256 of the embedding bytes and keeps the first 8 bytes as 16
                    // lowercase hex characters after the "api_" prefix, 20 characters in all. The
                    // same embedding bytes therefore always produce the same hash.
                    faceHash = "api_" + Convert.ToHexString(sha.ComputeHash(request.EmbeddingData), 0, 8).ToLowerInvariant();
                }

                catalog.SaveActorFaceEmbedding(id, request.EmbeddingData, faceHash, 1.0);
                return Ok(Models.ApiResult.Ok("Embedding saved"));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResult.Fail("Error saving embedding"));
            }
        }

        /// <summary>
        /// Like DeleteActor, this reports success whenever the catalog call completes without an
        /// exception.
        /// </summary>
        [HttpDelete("{id}/embedding")]
        public ActionResult<Models.ApiResult> DeleteActorEmbedding(int id)
        {
            if (!CanWrite())
                return StatusCode(403, Models.ApiResult.Fail("Editor or Admin role required"));

            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, Models.ApiResult.Fail("Catalog not available"));

            try
            {
                catalog.DeleteActorFaceEmbedding(id);
                return Ok(Models.ApiResult.Ok("Embedding deleted"));
            }
            catch (Exception)
            {
                return StatusCode(500, Models.ApiResult.Fail("Error deleting embedding"));
            }
        }
    }
}
