using System;

namespace VideoCatalogService.SceneClassification
{
	/// <summary>
	/// Object detections for one frame: the result rows and, when boxes were decoded, the individual instances.
	/// </summary>
	public sealed class FrameObjectDetections
	{
		/// <summary>
		/// Shared instance, so its arrays must not be modified.
		/// </summary>
		public static readonly FrameObjectDetections Empty = new FrameObjectDetections(Array.Empty<ObjectDetectionResult>(), null);

		public FrameObjectDetections(ObjectDetectionResult[] rows, ObjectDetectionResult[] instances)
		{
			Rows = rows ?? Array.Empty<ObjectDetectionResult>();
			// Null instances means boxes were not decoded; an empty array means they were decoded
			// and nothing was found.
			BoxesDecoded = instances != null;
			Instances = instances ?? Array.Empty<ObjectDetectionResult>();
		}

		public bool BoxesDecoded { get; }

		public ObjectDetectionResult[] Rows { get; }

		public ObjectDetectionResult[] Instances { get; }
	}
}
