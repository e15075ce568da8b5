namespace VideoCatalogService.ImageTagging;

/// <summary>
/// Nombres de carpeta de los modelos SigLIP: la carpeta compartida actual y la
/// carpeta anterior de tagging.
/// </summary>
public static class SiglipModelFolders
{
    /// <summary>
    /// These are folder names only. The model files are looked up inside a folder.
    /// </summary>
    public const string Shared = "TrainedTagModels";
    public const string LegacyTagging = "TagModels";
}
