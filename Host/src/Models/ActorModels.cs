/*
 * Request bodies for the actor routes; they hold values and have no behaviour. Every property is
 * nullable, so a field that is left out reads as null rather than as an empty string, 0 or false.
 */
namespace Host.Models;

/// <summary>
/// Search wins over Tags/FirstName/LastName; Tags is comma separated. SkipImageData defaults to true.
/// </summary>
public class ActorSearchRequest
{
    public string? Search { get; set; }

    public string? Tags { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    /// <summary>
    /// Nullable so that a value that is not sent can be told apart from an explicit false.
    /// </summary>
    public bool? SkipImageData { get; set; }

    public int? Limit { get; set; }
}

public class CreateActorRequest
{
    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? Bio { get; set; }

    public string? Link { get; set; }
}

/// <summary>
/// Same fields as CreateActorRequest.
/// </summary>
public class UpdateActorRequest
{
    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? Bio { get; set; }

    public string? Link { get; set; }
}

public class TagActorRequest
{
    public string? Tags { get; set; }
}

public class SaveEmbeddingRequest
{
    public byte[]? EmbeddingData { get; set; }
}
