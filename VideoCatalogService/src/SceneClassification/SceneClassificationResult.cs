namespace VideoCatalogService.SceneClassification
{
    /// <summary>One scene label of an image with its confidence (0-1).</summary>
    public class SceneClassificationResult
    {
        public string Label { get; set; }
        public float Confidence { get; set; }
    }

    /// <summary>
    /// One detected object class with its confidence; BoundingBox is (x, y, width, height) in image
    /// pixels when boxes were decoded.
    /// </summary>
    public class ObjectDetectionResult
    {
        public string Label { get; set; }
        public float Confidence { get; set; }
        public (int, int, int, int) BoundingBox { get; set; }
    }
}
