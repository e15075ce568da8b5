/*
 * Checks the catalog's AI services end to end on models the test writes itself. A small protobuf
 * encoder builds ONNX graphs whose outputs are simple functions of the picture's mean colour, or
 * fixed numbers, so every expected tag, score and box can be worked out by hand. SiglipFolder lays
 * out one SigLIP-style folder (vision graph, metadata, tag list, tag matrix and stats) that the
 * image-tagging, thumbnail-embedding and trained-tag tests share. Pictures are PNGs built with
 * SkiaSharp from full-height colour bands. Most services are also shown refusing a folder that
 * lacks their files.
 */
using System.Drawing;
using System.Text;
using SkiaSharp;
using VideoCatalogService;
using VideoCatalogService.FaceRecognition;
using VideoCatalogService.ImageTagging;
using VideoCatalogService.SceneClassification;
using VideoCatalogService.TrainedTags;
using Xunit;

namespace ZalnoNia.Tests;

// The AI steps run on tiny ONNX graphs the tests write themselves (no model ships here).
public class AiStepsTests
{
    // Just enough of the ONNX protobuf (ModelProto/GraphProto/NodeProto/TensorProto) for a few float nodes.
    static class Onnx
    {
        static byte[] Cat(IEnumerable<byte[]> parts) => parts.SelectMany(p => p).ToArray();
        static byte[] Cat(params byte[][] parts) => Cat((IEnumerable<byte[]>)parts);
        /// <summary>
        /// Protobuf varint: seven bits per byte, low bits first, with the top bit set on every byte
        /// but the last; 300 becomes 0xAC 0x02.
        /// </summary>
        static byte[] Varint(ulong v)
        {
            var b = new List<byte>();
            for (; v >= 0x80; v >>= 7) b.Add((byte)(v | 0x80));
            b.Add((byte)v);
            return b.ToArray();
        }
        /// <summary>
        /// Varint field: the key is the field number shifted left three with wire type 0, so field
        /// 20 gives key 160, written 0xA0 0x01.
        /// </summary>
        static byte[] Int(int no, long v) => Cat(Varint((ulong)(no << 3)), Varint((ulong)v));
        static byte[] Bytes(int no, byte[] v) => Cat(Varint((ulong)(no << 3 | 2)), Varint((ulong)v.Length), v);
        static byte[] Str(int no, string s) => Bytes(no, Encoding.UTF8.GetBytes(s));

        /// <summary>
        /// ONNX TensorProto: dims (field 1) one varint each, data_type (2) = 1 for FLOAT, name (8),
        /// and raw_data (9) holding the floats' bytes in row-major order.
        /// </summary>
        public static byte[] Floats(string name, int[] dims, float[] data) =>
            Cat(Cat(dims.Select(d => Int(1, d))), Int(2, 1), Str(8, name), Bytes(9, data.SelectMany(BitConverter.GetBytes).ToArray()));
        public static byte[] Node(string op, string[] inputs, string output, params byte[][] attributes) =>
            Cat(Cat(inputs.Select(i => Str(1, i))), Str(2, output), Str(4, op), Cat(attributes.Select(a => Bytes(5, a))));
        public static byte[] Ints(string name, params long[] values) => Cat(Str(1, name), Cat(values.Select(v => Int(8, v))), Int(20, 7));
        public static byte[] Int(string name, long value) => Cat(Str(1, name), Int(3, value), Int(20, 2));
        static byte[] Value(string name, int[] dims) =>
            Cat(Str(1, name), Bytes(2, Bytes(1, Cat(Int(1, 1), Bytes(2, Cat(dims.Select(d => Bytes(1, Int(1, d)))))))));

        /// <summary>
        /// ModelProto with ir_version 8, one opset import of version 13 and the graph in field 7,
        /// whose nodes, initializers, input and output go in fields 1, 5, 11 and 12.
        /// </summary>
        public static void Write(string path, (string name, int[] dims) input, (string name, int[] dims) output, byte[][] nodes, params byte[][] initializers) =>
            File.WriteAllBytes(path, Cat(Int(1, 8), Bytes(8, Int(2, 13)), Bytes(7, Cat(
                Cat(nodes.Select(n => Bytes(1, n))), Str(2, "tiny"), Cat(initializers.Select(t => Bytes(5, t))),
                Bytes(11, Value(input.name, input.dims)), Bytes(12, Value(output.name, output.dims))))));

        // Mean colour of the picture times a 3×n matrix: [1,3,s,s] -> [1,n].
        public static void MeanColour(string path, string input, string output, int size, float[] weights) =>
            Write(path, (input, new[] { 1, 3, size, size }), (output, new[] { 1, weights.Length / 3 }),
                new[] { Node("ReduceMean", new[] { input }, "m", Ints("axes", 2, 3), Int("keepdims", 0)), Node("MatMul", new[] { "m", "w" }, output) },
                Floats("w", new[] { 3, weights.Length / 3 }, weights));
    }

    static string NewFolder() => Directory.CreateTempSubdirectory("fvc-ai").FullName;

    static byte[] Png(int width, int height, params (SKColor colour, int x, int w)[] bands)
    {
        using var bitmap = new SKBitmap(width, height);
        using (var canvas = new SKCanvas(bitmap))
            foreach (var (colour, x, w) in bands) canvas.DrawRect(x, 0, w, height, new SKPaint { Color = colour });
        return SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    static readonly byte[] Red = Png(16, 16, (SKColors.Red, 0, 16));
    static readonly float S3 = 1 / MathF.Sqrt(3);

    // SigLIP folder: the vision graph's embedding is the picture's mean colour in SigLIP's [-1,1] scale.
    static string SiglipFolder()
    {
        string dir = NewFolder();
        Onnx.MeanColour(Path.Combine(dir, "siglip2_vision.onnx"), "pixel_values", "pooler_output", 16, new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });
        File.WriteAllText(Path.Combine(dir, "preset_meta.json"), "{\"model_id\":\"tiny-siglip\",\"image_size\":16}");
        File.WriteAllLines(Path.Combine(dir, "tags.txt"), new[] { "red", "blue" });
        // Tag rows are unit red (1,-1,-1)/√3 and unit blue (-1,-1,1)/√3; against a red picture
        // their cosines are 1 and (-1+1-1)/3 = -1/3.
        WriteMatrix(Path.Combine(dir, "tag_matrix.bin"), 2, 3, S3, -S3, -S3, -S3, -S3, S3);
        // With 0 and 0.1 as each tag's mean and spread, red's cosine of 1 gives (1-0)/0.1 = 10,
        // the z-score ImageTaggingTagsRedPicture expects, and blue's -1/3 gives about -3.3.
        WriteMatrix(Path.Combine(dir, "tag_stats.bin"), 2, 2, 0f, 0.1f, 0f, 0.1f);
        return dir;
    }

    static void WriteMatrix(string path, int rows, int cols, params float[] data)
    {
        using var w = new BinaryWriter(File.Create(path));
        w.Write(rows); w.Write(cols);
        foreach (var v in data) w.Write(v);
    }

    [Fact]
    public void ImageTaggingTagsRedPicture()
    {
        using var service = new ImageTaggingService();
        Assert.True(service.Initialize(SiglipFolder()), service.LastError);
        var tags = service.TagImage(Red);
        Assert.Equal(new[] { "red" }, tags.Select(t => t.Label));
        Assert.Equal(10f, tags[0].ZScore, 2);
    }

    [Fact]
    public void ThumbnailEmbeddingIsUnitMeanColour()
    {
        using var service = new ThumbnailEmbeddingService();
        Assert.False(service.Initialize(NewFolder()));
        Assert.True(service.Initialize(SiglipFolder()), service.LastError);
        Assert.Equal("tiny-siglip", service.ModelId);
        Assert.Equal(new[] { S3, -S3, -S3 }, service.Embed(Red)!, (a, b) => Math.Abs(a - b) < 1e-3);
    }

    [Fact]
    public void TrainedTagsFromCatalogMatchFrameAndCrop()
    {
        var catalog = new SQLiteVideoCatalog();
        Assert.True(catalog.Connect(Path.Combine(NewFolder(), "catalog.vcat"), ""));
        byte[] red = EmbeddingCodec.ToHalf(new[] { S3, -S3, -S3 });
        catalog.AddTrainedTagExample(catalog.CreateTrainedTag("Red", null, "tiny-siglip"), red, null, null, null);
        catalog.AddTrainedTagExample(catalog.CreateTrainedTag("Red person", "person", "tiny-siglip"), red, null, null, null);
        catalog.AddTrainedTagExample(catalog.CreateTrainedTag("Old", null, "another-model"), red, null, null, null);

        using var service = new TrainedTagService();
        Assert.False(service.Initialize(NewFolder()));
        Assert.True(service.Initialize(SiglipFolder()), service.LastError);
        Assert.Equal(2, TrainedTagCatalogLoader.LoadFromCatalog(catalog, service));
        Assert.Equal(new[] { "Old" }, service.MismatchedTagNames);
        Assert.True(service.HasCropTags);

        // Whole red frame, no boxes: both tags match the frame.
        Assert.Equal(new[] { "Red", "Red person" }, service.ProcessImage(Red, null).Select(m => m.Name).OrderBy(n => n));

        // Red left half, blue right half: the frame is no longer red, the person box on the red half is.
        byte[] split = Png(32, 16, (SKColors.Red, 0, 16), (SKColors.Blue, 16, 16));
        // The whole frame's mean colour is (0,-1,0), whose cosine with the red example is 1/√3 ≈
        // 0.58, so no frame tag is expected; the crop (0,0,16,16) covers only red, so Red person
        // matches near 1 and reports that box.
        var match = Assert.Single(service.ProcessImage(split, new[] { ("person", new Rectangle(0, 0, 16, 16)) }));
        Assert.Equal("Red person", match.Name);
        Assert.Equal("{\"x\":0,\"y\":0,\"w\":16,\"h\":16}", match.BoundingBoxJson);
        Assert.True(match.Cosine > 0.99);
        catalog.Disconnect();
    }

    [Fact]
    public void SceneAndObjectModelsClassifyAndDetect()
    {
        string dir = NewFolder();
        using var service = new SceneClassificationService();
        Assert.False(service.Initialize(dir, 0, "yolox_l.onnx"));

        // Scene: mean ImageNet-normalized colour; red scores "desert", blue "ocean".
        Onnx.MeanColour(Path.Combine(dir, "resnet50_places365.onnx"), "input", "logits", 8, new float[] { 1, -1, 0, 0, -1, 1 });
        File.WriteAllLines(Path.Combine(dir, "categories_places365.txt"), new[] { "/d/desert 0", "/o/ocean 1" });

        // YOLOX head for a 32×32 input: 16+4+1 anchors of (x, y, log w, log h, objectness, 2 classes), a
        // constant plus 0 × the picture's mean.
        var head = new float[21 * 7];
        void Anchor(int i, params float[] v) => v.CopyTo(head, i * 7);
        // YOLOX decode for cell (0,0) at stride 8: centre (0.5+0)·8 = 4 and size e^(ln 2)·8 = 16,
        // so the box runs from -4 to 12 on each axis, with score 1·0.9 = 0.9.
        Anchor(0, 0.5f, 0.5f, MathF.Log(2), MathF.Log(2), 1f, 0.9f, 0f); // person at (-4,-4)-(12,12)
        // Cell (1,0): centre (-0.5+1)·8 = 4 gives the same box with score 0.8, so only the 0.9
        // person is expected to survive.
        Anchor(1, -0.5f, 0.5f, MathF.Log(2), MathF.Log(2), 1f, 0.8f, 0f); // the same box again
        // Anchor 20 is the lone 1×1 cell at stride 32, after the 4×4 and 2×2 grids; the car scores
        // 0.7·1 = 0.7, above the 0.5 threshold.
        Anchor(20, 0.5f, 0.5f, 0.5f, 0.5f, 0.7f, 0f, 1f);                // car in the 32-stride cell
        // Output = mean·0 + head: the head comes out unchanged for any picture, and the mean only
        // gives the graph a path from its input.
        Onnx.Write(Path.Combine(dir, "yolox_l.onnx"), ("images", new[] { 1, 3, 32, 32 }), ("output", new[] { 1, 21, 7 }),
            new[]
            {
                Onnx.Node("ReduceMean", new[] { "images" }, "m", Onnx.Ints("axes", 1, 2, 3), Onnx.Int("keepdims", 0)),
                Onnx.Node("Mul", new[] { "m", "zero" }, "z"),
                Onnx.Node("Add", new[] { "z", "head" }, "output")
            },
            Onnx.Floats("zero", new[] { 1 }, new[] { 0f }), Onnx.Floats("head", new[] { 1, 21, 7 }, head));
        File.WriteAllLines(Path.Combine(dir, "coco_labels.txt"), new[] { "person", "car" });

        Assert.True(service.Initialize(dir, 0, "yolox_l.onnx"), service.LastError);
        Assert.True(service.HasSceneModel && service.HasObjectModel);

        // Logits are (R-B, B-R) of the normalized mean colour, so desert's probability is
        // 1/(1+e^(-2(R-B))), above 0.99 once R-B passes about 2.3; red with ImageNet's usual mean
        // and std gives R-B ≈ 4.05, and ocean falls below 0.5.
        var scene = Assert.Single(service.ClassifyScene(Red, 0.5f, 3));
        Assert.Equal("desert", scene.Label);
        Assert.True(scene.Confidence > 0.99f);

        var objects = service.DetectObjectsWithBoxes(Png(32, 32, (SKColors.Red, 0, 32)), 0.5f);
        Assert.Equal(new[] { "person", "car" }, objects.Select(o => o.Label));
        // The box from -4 to 12 is cut to the 32×32 picture, leaving 0 to 12 on each axis.
        Assert.Equal((0, 0, 12, 12), objects[0].BoundingBox);
        Assert.Equal(0.9f, objects[0].Confidence, 3);
    }

    [Fact]
    public void FaceEngineRefusesWithoutItsModelFiles()
    {
        using var service = new FaceRecognitionService();
        Assert.False(service.Initialize(NewFolder()));
        Assert.False(service.IsInitialized);
        Assert.Contains("shape_predictor_5_face_landmarks.dat", service.LastError);
        Assert.Empty(service.DetectFacesWithEmbeddings(Red));
    }
}
