using System;

namespace VideoCatalogService.FaceRecognition;

/// <summary>
/// A 128-dimensional face embedding (1024 bytes as double[]).
/// Serialized as raw bytes to avoid any float-to-text precision loss.
/// </summary>
public class FaceEmbedding
{
    public const int Dimensions = 128;

    /// <summary>128-dimensional embedding (8-byte double-precision floats).</summary>
    public double[] Data { get; set; } = null!;

    /// <summary>Bounding box of the detected face (x, y, width, height) in pixels.</summary>
    public (int X, int Y, int W, int H) BoundingBox { get; set; }

    /// <summary>Confidence of the face detection (0..1), if reported by the detector.</summary>
    public double DetectionConfidence { get; set; }

    /// <summary>Serializes the embedding to a byte array for BLOB storage.</summary>
    public byte[] ToBytes()
    {
        if (Data is null) return null!;
        // 128 doubles give 1024 bytes, written in the machine's native byte order.
        var bytes = new byte[Data.Length * sizeof(double)];
        Buffer.BlockCopy(Data, 0, bytes, 0, bytes.Length);
        return bytes;
    }

    /// <summary>Deserializes an embedding from a byte array.</summary>
    public static FaceEmbedding FromBytes(byte[] bytes)
    {
        // Returns null for a null array or any length other than 1024 bytes.
        if (bytes is null || bytes.Length != Dimensions * sizeof(double)) return null!;
        var data = new double[Dimensions];
        Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
        return new FaceEmbedding { Data = data };
    }

    /// <summary>Returns the bounding box as a JSON object string.</summary>
    public string GetBoundingBoxJson() =>
        $"{{\"x\":{BoundingBox.X},\"y\":{BoundingBox.Y},\"w\":{BoundingBox.W},\"h\":{BoundingBox.H}}}";
}
