/*
 * Carries one tag hit: the label and its index, raw cosine, z-score and display confidence.
 */
namespace VideoCatalogService.ImageTagging;

public class ImageTagResult
{
    public string Label { get; set; } = null!;
    public float Confidence { get; set; }
    public float ZScore { get; set; }
    public float Cosine { get; set; }
    public int LabelIndex { get; set; }
}
