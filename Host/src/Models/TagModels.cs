/*
 * Request bodies for tags, tag groups and genres. Every property is nullable, so a field that is
 * left out reads as null.
 */
namespace Host.Models;

public class CreateTagRequest
{
    public string? Name { get; set; }

    /// <summary>
    /// This is an int here, while the parent of a bin in CreateBinRequest is a long.
    /// </summary>
    public int? ParentId { get; set; }

    public uint? Color { get; set; }

    public string? Description { get; set; }

    public string? Link { get; set; }
}

public class UpdateTagRequest
{
    public string? Name { get; set; }

    public uint? Color { get; set; }

    public string? Description { get; set; }

    public string? Link { get; set; }
}

public class CreateTagGroupRequest
{
    public string? Name { get; set; }
}

public class RenameTagGroupRequest
{
    public string? Name { get; set; }
}

public class RenameGenreRequest
{
    public string? OldName { get; set; }

    public string? NewName { get; set; }
}
