/*
 * Loads up to two ONNX Runtime models from one folder and runs them on encoded images: a scene
 * classifier whose softmax output is paired with text labels, and an object detector of one of
 * three output families. Initialize, under a lock, reads the labels, opens the sessions, reads
 * each input size and picks the detector's family and pixel preparation. ClassifyScene and Detect
 * copy the session into a local without locking, decode the image, build a tensor with ToTensor
 * and run it. Detect maps each family's output to class, score and corners in original image
 * pixels, then labels, clamps and groups them.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace VideoCatalogService.SceneClassification
{
    /// <summary>
    /// Scene classification and object detection on ONNX Runtime, from one model folder (SceneModels):
    ///   scene:  resnet50_places365.onnx + categories_places365.txt (one class a line in output order;
    ///           Places365's "/a/abbey 0" form is read as "abbey"), ImageNet-normalized RGB, softmax.
    ///   object: the configured file (yolox_l.onnx by default) + &lt;model name&gt;_labels.txt or
    ///           coco_labels.txt (one class a line). The family is told by the output names: logits +
    ///           pred_boxes is DETR, scores + labels + boxes a post-processed DETR, anything else YOLOX.
    /// Either model may be missing; Initialize fails only when neither loads.
    /// </summary>
    public sealed class SceneClassificationService : ISceneClassificationService
    {
        public const string SceneModelFile = "resnet50_places365.onnx";
        public const string SceneLabelsFile = "categories_places365.txt";
        public const string DefaultObjectModelFile = "yolox_l.onnx";
        public const string ObjectLabelsFile = "coco_labels.txt";

        /// <summary>
        /// A box whose IoU with a kept, higher-scoring box of the same class exceeds this is
        /// dropped.
        /// </summary>
        private const float NmsIou = 0.45f;
        /// <summary>
        /// Per-channel RGB mean and deviation, applied to 0-1 values for the scene model and for
        /// DETR with logits.
        /// </summary>
        private static readonly float[] ImageNetMean = { 0.485f, 0.456f, 0.406f };
        private static readonly float[] ImageNetStd = { 0.229f, 0.224f, 0.225f };
        /// <summary>
        /// YOLOX head strides. For a 640×640 input the grids are 80×80, 40×40 and 20×20, so 6400 +
        /// 1600 + 400 = 8400 anchor rows.
        /// </summary>
        private static readonly int[] YoloxStrides = { 8, 16, 32 };

        /// <summary>
        /// Only Initialize and Dispose take this lock; inference reads the session fields without
        /// it, into locals.
        /// </summary>
        private readonly object _lock = new();
        private InferenceSession? _sceneSession;
        private InferenceSession? _objectSession;
        private string[] _sceneLabels = Array.Empty<string>();
        private string[] _objectLabels = Array.Empty<string>();
        /// <summary>
        /// Defaults used until InputSize reads the model's fixed dimensions.
        /// </summary>
        private (int h, int w) _sceneSize = (224, 224);
        private (int h, int w) _objectSize = (640, 640);
        /// <summary>
        /// Set together in Initialize from the detector's output names; Detect branches on both.
        /// </summary>
        private ObjectModelFamily _objectFamily;
        private ObjectPreprocess _objectPreprocess;
        private bool _isInitialized;
        private bool _disposed;
        private string? _lastError;
        private string? _loadedObjectModelFile;

        public bool IsInitialized => _isInitialized;
        public string? LoadedObjectModelFile => _loadedObjectModelFile;
        public bool HasSceneModel => _sceneSession != null;
        public bool HasObjectModel => _objectSession != null;
        public string? LastError => _lastError;

        public bool Initialize(string modelPath) => Initialize(modelPath, 0);

        /// <summary>
        /// A poolSize of 0 is treated as 1 when the cores are split.
        /// </summary>
        public bool Initialize(string modelPath, int poolSize) => Initialize(modelPath, poolSize, DefaultObjectModelFile);

        public bool Initialize(string modelPath, int poolSize, string objectModelFile)
        {
            lock (_lock)
            {
                // Once initialized, later calls return true without loading anything, whatever
                // object model file they name.
                if (_isInitialized) return true;
                if (string.IsNullOrEmpty(modelPath) || !Directory.Exists(modelPath))
                {
                    _lastError = "Scene model path does not exist: " + modelPath;
                    return false;
                }

                // With 16 cores and poolSize 4 each session gets 4 intra-op threads; with poolSize
                // 0 it gets all 16.
                var options = new SessionOptions
                {
                    InterOpNumThreads = 1,
                    // ORT sessions run concurrently; the cores are split over the expected callers.
                    IntraOpNumThreads = Math.Max(1, Environment.ProcessorCount / Math.Max(1, poolSize))
                };
                var errors = new List<string>();

                string sceneModel = Path.Combine(modelPath, SceneModelFile);
                string sceneLabels = Path.Combine(modelPath, SceneLabelsFile);
                if (File.Exists(sceneModel) && File.Exists(sceneLabels))
                {
                    try
                    {
                        // Blank lines are dropped, so label i is the i-th non-blank line and must
                        // match output index i.
                        _sceneLabels = File.ReadAllLines(sceneLabels).Where(l => !string.IsNullOrWhiteSpace(l)).Select(SceneLabel).ToArray();
                        _sceneSession = new InferenceSession(sceneModel, options);
                        _sceneSize = InputSize(_sceneSession, 224);
                    }
                    catch (Exception ex) { errors.Add($"{SceneModelFile}: {ex.GetType().Name}: {ex.Message}"); }
                }
                else errors.Add($"Missing scene model files: {SceneModelFile}, {SceneLabelsFile}");

                if (!string.IsNullOrEmpty(objectModelFile))
                {
                    string objectModel = Path.Combine(modelPath, objectModelFile);
                    // Label file lookup: "detr.onnx" first tries "detr_labels.txt", then falls
                    // back to coco_labels.txt.
                    string objectLabels = Path.Combine(modelPath, Path.GetFileNameWithoutExtension(objectModelFile) + "_labels.txt");
                    if (!File.Exists(objectLabels)) objectLabels = Path.Combine(modelPath, ObjectLabelsFile);
                    if (File.Exists(objectModel) && File.Exists(objectLabels))
                    {
                        try
                        {
                            _objectLabels = File.ReadAllLines(objectLabels).Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l.Trim()).ToArray();
                            _objectSession = new InferenceSession(objectModel, options);
                            var outputs = _objectSession.OutputMetadata.Keys.ToArray();
                            // pred_boxes is checked first, so an output set with both pred_boxes
                            // and scores is read as DETR with logits; the labels output is not
                            // checked here.
                            _objectFamily = outputs.Contains("pred_boxes") ? ObjectModelFamily.DetrLogits
                                : outputs.Contains("scores") && outputs.Contains("boxes") ? ObjectModelFamily.DetrPostProcessed
                                : ObjectModelFamily.YoloX;
                            // YOLOX takes raw 0-255 values in BGR order, DETR with logits
                            // ImageNet-normalized RGB, and the post-processed family plain RGB in
                            // 0-1.
                            _objectPreprocess = _objectFamily switch
                            {
                                ObjectModelFamily.YoloX => ObjectPreprocess.YoloxBgrRaw,
                                ObjectModelFamily.DetrLogits => ObjectPreprocess.Rgb01ImageNet,
                                _ => ObjectPreprocess.Rgb01
                            };
                            _objectSize = InputSize(_objectSession, 640);
                            _loadedObjectModelFile = Path.GetFileName(objectModelFile);
                        }
                        catch (Exception ex) { errors.Add($"{objectModelFile}: {ex.GetType().Name}: {ex.Message}"); }
                    }
                    else errors.Add($"Missing object model files: {objectModelFile}, {ObjectLabelsFile}");
                }

                // One loaded model is enough; in that case the other model's errors are dropped
                // and LastError is not set.
                if (_sceneSession == null && _objectSession == null)
                {
                    _lastError = string.Join("; ", errors);
                    return false;
                }
                _isInitialized = true;
                return true;
            }
        }

        public SceneClassificationResult[] ClassifyScene(byte[] imageData, float minConfidence = 0.1f, int maxResults = 5)
        {
            var session = _sceneSession;
            // The session is read once into a local, so the later null check and the Run call use
            // the same reference.
            if (!_isInitialized || session == null || imageData == null || imageData.Length == 0) return Array.Empty<SceneClassificationResult>();
            try
            {
                using var bitmap = Decode(imageData);
                // The scene input is stretched to the full model size, so no padding is drawn.
                var input = ToTensor(bitmap, _sceneSize, _sceneSize.w, _sceneSize.h, ObjectPreprocess.Rgb01ImageNet);
                using var results = session.Run(new[] { NamedOnnxValue.CreateFromTensor(session.InputMetadata.Keys.First(), input) });
                // The first output is taken as raw class scores for the whole image and turned
                // into probabilities here.
                var probs = Softmax(results.First().AsTensor<float>().ToArray());
                // Outputs beyond the label file are named "class_<index>"; a negative maxResults
                // gives no results.
                return probs
                    .Select((p, i) => new SceneClassificationResult { Label = i < _sceneLabels.Length ? _sceneLabels[i] : "class_" + i, Confidence = p })
                    .Where(r => r.Confidence >= minConfidence)
                    .OrderByDescending(r => r.Confidence)
                    .Take(Math.Max(0, maxResults))
                    .ToArray();
            }
            catch (Exception ex)
            {
                // Errors never reach the caller; they only replace LastError.
                _lastError = ex.Message;
                return Array.Empty<SceneClassificationResult>();
            }
        }

        /// <summary>One row per detected class: its best instance.</summary>
        public ObjectDetectionResult[] DetectObjects(byte[] imageData, float minConfidence = 0.5f) => Detect(imageData, minConfidence).Rows;

        /// <summary>Every instance left after non-maximum suppression.</summary>
        public ObjectDetectionResult[] DetectObjectsWithBoxes(byte[] imageData, float minConfidence = 0.5f) => Detect(imageData, minConfidence).Instances;

        /// <summary>
        /// Copies, so callers cannot alter the stored labels.
        /// </summary>
        public string[] GetSceneLabels() => _sceneLabels.ToArray();

        public string[] GetObjectLabels() => _objectLabels.ToArray();

        private FrameObjectDetections Detect(byte[] imageData, float minConfidence)
        {
            var session = _objectSession;
            if (!_isInitialized || session == null || imageData == null || imageData.Length == 0) return FrameObjectDetections.Empty;
            try
            {
                using var bitmap = Decode(imageData);
                int imgW = bitmap.Width, imgH = bitmap.Height;
                // YOLOX keeps the aspect ratio (letterbox at the top left); DETR stretches, its boxes
                // being relative.
                float ratio = Math.Min((float)_objectSize.w / imgW, (float)_objectSize.h / imgH);
                // A 1920×1080 frame into a 640×640 YOLOX input gives ratio min(0.333, 0.593) =
                // 0.333, drawn as 640×360 with the rest padded.
                var input = _objectFamily == ObjectModelFamily.YoloX
                    ? ToTensor(bitmap, _objectSize, Math.Max(1, (int)(imgW * ratio)), Math.Max(1, (int)(imgH * ratio)), _objectPreprocess)
                    : ToTensor(bitmap, _objectSize, _objectSize.w, _objectSize.h, _objectPreprocess);
                using var results = session.Run(new[] { NamedOnnxValue.CreateFromTensor(session.InputMetadata.Keys.First(), input) });

                // Each entry holds a class index, a score and x1, y1, x2, y2 in original image
                // pixels.
                var found = new List<(int cls, float score, float x1, float y1, float x2, float y2)>();
                if (_objectFamily == ObjectModelFamily.YoloX)
                {
                    var output = results.First().AsTensor<float>();
                    // Output shape is [1, n, stride]: per row cx, cy, w, h, the objectness value,
                    // then stride − 5 class scores (85 gives 80 classes).
                    int n = output.Dimensions[1], stride = output.Dimensions[2];
                    var data = output.ToArray();
                    // Raw head output is decoded on the stride grids; an export that decodes itself
                    // gives input-pixel boxes already.
                    var grid = YoloxStrides.SelectMany(s => Enumerable.Range(0, (_objectSize.h / s) * (_objectSize.w / s))
                        .Select(i => (gx: i % (_objectSize.w / s), gy: i / (_objectSize.w / s), s))).ToArray();
                    // Raw head output has one row per grid cell, 8400 for a 640×640 input; any
                    // other row count is read as boxes already decoded to input pixels.
                    bool raw = grid.Length == n;
                    for (int i = 0; i < n; i++)
                    {
                        int o = i * stride;
                        int best = 0;
                        for (int c = 1; c < stride - 5; c++) if (data[o + 5 + c] > data[o + 5 + best]) best = c;
                        // Objectness times the best class score; 0.9 × 0.6 = 0.54 passes the
                        // default 0.5.
                        float score = data[o + 4] * data[o + 5 + best];
                        if (score < minConfidence) continue;
                        float cx = data[o], cy = data[o + 1], w = data[o + 2], h = data[o + 3];
                        if (raw)
                        {
                            var (gx, gy, s) = grid[i];
                            // For a stride-16 cell at gx = 3 with cx = 0.5: (0.5 + 3) × 16 = 56
                            // input pixels; w = 0 gives exp(0) × 16 = 16 pixels.
                            cx = (cx + gx) * s; cy = (cy + gy) * s;
                            w = MathF.Exp(w) * s; h = MathF.Exp(h) * s;
                        }
                        // Dividing by ratio maps input pixels back to the image; since the
                        // letterbox sits at the top left there is no offset. 56 / 0.333 ≈ 168.
                        found.Add((best, score, (cx - w / 2) / ratio, (cy - h / 2) / ratio, (cx + w / 2) / ratio, (cy + h / 2) / ratio));
                    }
                    // Suppression runs for YOLOX only; the DETR branches keep their boxes as the
                    // model gives them.
                    found = Nms(found);
                }
                else if (_objectFamily == ObjectModelFamily.DetrLogits)
                {
                    var logits = results.First(r => r.Name == "logits").AsTensor<float>();
                    var boxes = results.First(r => r.Name == "pred_boxes").AsTensor<float>().ToArray();
                    // logits is [1, queries, classes]; pred_boxes holds four relative values per
                    // query: cx, cy, w, h.
                    int queries = logits.Dimensions[1], classes = logits.Dimensions[2];
                    var all = logits.ToArray();
                    for (int q = 0; q < queries; q++)
                    {
                        // The last class is "no object".
                        var p = Softmax(all.Skip(q * classes).Take(classes).ToArray());
                        int best = 0;
                        // The loop stops before the last class, so "no object" never wins.
                        for (int c = 1; c < classes - 1; c++) if (p[c] > p[best]) best = c;
                        if (p[best] < minConfidence) continue;
                        // Relative boxes are scaled by the original size, since the image was
                        // stretched to fill the input.
                        float cx = boxes[q * 4] * imgW, cy = boxes[q * 4 + 1] * imgH, w = boxes[q * 4 + 2] * imgW, h = boxes[q * 4 + 3] * imgH;
                        found.Add((best, p[best], cx - w / 2, cy - h / 2, cx + w / 2, cy + h / 2));
                    }
                }
                else
                {
                    var scores = results.First(r => r.Name == "scores").AsTensor<float>().ToArray();
                    var labelsValue = results.First(r => r.Name == "labels");
                    // Exports give labels as int64 or as float; both are cast to int.
                    var labels = labelsValue.ElementType == TensorElementType.Int64
                        ? labelsValue.AsTensor<long>().Select(v => (int)v).ToArray()
                        : labelsValue.AsTensor<float>().Select(v => (int)v).ToArray();
                    var boxes = results.First(r => r.Name == "boxes").AsTensor<float>().ToArray();
                    // Boxes are x1,y1,x2,y2 in input pixels.
                    float sx = (float)imgW / _objectSize.w, sy = (float)imgH / _objectSize.h;
                    // For a 1280×720 image and a 640×640 input, sx = 2 and sy = 1.125.
                    for (int q = 0; q < scores.Length; q++)
                    {
                        if (scores[q] < minConfidence) continue;
                        found.Add((labels[q], scores[q], boxes[q * 4] * sx, boxes[q * 4 + 1] * sy, boxes[q * 4 + 2] * sx, boxes[q * 4 + 3] * sy));
                    }
                }

                // Sorted by score, then truncated to int and clamped into the image: x1 = −5.7
                // becomes −5, then 0. Corners become x, y, width, height.
                var instances = found
                    .OrderByDescending(f => f.score)
                    .Select(f =>
                    {
                        int x1 = Math.Clamp((int)f.x1, 0, imgW), y1 = Math.Clamp((int)f.y1, 0, imgH);
                        int x2 = Math.Clamp((int)f.x2, 0, imgW), y2 = Math.Clamp((int)f.y2, 0, imgH);
                        return new ObjectDetectionResult
                        {
                            Label = f.cls >= 0 && f.cls < _objectLabels.Length ? _objectLabels[f.cls] : "class_" + f.cls,
                            Confidence = f.score,
                            BoundingBox = (x1, y1, x2 - x1, y2 - y1)
                        };
                    })
                    .ToArray();
                // GroupBy keeps first-seen order, so on the score-sorted list each row is that
                // label's highest-scoring instance, and the rows stay in descending score.
                var rows = instances.GroupBy(r => r.Label).Select(g => g.First()).ToArray();
                return new FrameObjectDetections(rows, instances);
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return FrameObjectDetections.Empty;
            }
        }

        /// <summary>
        /// Greedy per class: boxes are visited from highest score down, and a box is kept unless it
        /// overlaps a kept box of its own class above NmsIou. Boxes of different classes never
        /// suppress each other.
        /// </summary>
        private static List<(int cls, float score, float x1, float y1, float x2, float y2)> Nms(List<(int cls, float score, float x1, float y1, float x2, float y2)> boxes)
        {
            var kept = new List<(int cls, float score, float x1, float y1, float x2, float y2)>();
            foreach (var b in boxes.OrderByDescending(b => b.score))
            {
                bool suppressed = kept.Any(k => k.cls == b.cls && Iou(k, b) > NmsIou);
                if (!suppressed) kept.Add(b);
            }
            return kept;
        }

        private static float Iou((int cls, float score, float x1, float y1, float x2, float y2) a, (int cls, float score, float x1, float y1, float x2, float y2) b)
        {
            // Boxes (0,0,10,10) and (5,0,15,10) overlap 5 × 10 = 50 over a union of 100 + 100 − 50
            // = 150, giving 0.333, below 0.45, so both are kept.
            float iw = Math.Max(0, Math.Min(a.x2, b.x2) - Math.Max(a.x1, b.x1));
            float ih = Math.Max(0, Math.Min(a.y2, b.y2) - Math.Max(a.y1, b.y1));
            float inter = iw * ih;
            float union = (a.x2 - a.x1) * (a.y2 - a.y1) + (b.x2 - b.x1) * (b.y2 - b.y1) - inter;
            // Degenerate boxes with no positive union give 0.
            return union > 0 ? inter / union : 0;
        }

        private static Bitmap Decode(byte[] imageData)
        {
            using var ms = new MemoryStream(imageData);
            // Data GDI+ cannot read throws here, and the callers' catch turns that into an empty
            // result.
            return new Bitmap(ms);
        }

        /// <summary>
        /// NCHW tensor of the input size; the picture is scaled to drawW×drawH at the top left and the
        /// rest is padded (114 for YOLOX, as it was trained, else 0).
        /// </summary>
        private static DenseTensor<float> ToTensor(Bitmap bitmap, (int h, int w) size, int drawW, int drawH, ObjectPreprocess mode)
        {
            // Clamping keeps the drawn area inside the tensor when the scaled size rounds past the
            // input size.
            drawW = Math.Min(drawW, size.w);
            drawH = Math.Min(drawH, size.h);
            // In a 24-bit bitmap each row is padded to a multiple of 4 bytes: a width of 3 needs 9
            // bytes, so the stride is 12.
            using var resized = new Bitmap(drawW, drawH, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(resized))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                g.DrawImage(bitmap, 0, 0, drawW, drawH);
            }
            // The pixels are copied out while locked, so the loops below read a plain array.
            var data = resized.LockBits(new Rectangle(0, 0, drawW, drawH), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] pixels;
            int stride;
            try
            {
                stride = data.Stride;
                pixels = new byte[stride * drawH];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            }
            finally { resized.UnlockBits(data); }

            // Planar layout: channel c of pixel (x, y) sits at c × plane + y × size.w + x.
            int plane = size.h * size.w;
            var buffer = new float[3 * plane];
            // The undrawn area stays at 114 for YOLOX and at 0, the new array's value, for the
            // other modes.
            if (mode == ObjectPreprocess.YoloxBgrRaw) Array.Fill(buffer, 114f);
            for (int y = 0; y < drawH; y++)
            {
                for (int x = 0; x < drawW; x++)
                {
                    // Rows are stepped by the padded stride, not by drawW × 3.
                    int p = y * stride + x * 3;
                    int idx = y * size.w + x;
                    // Pixels are B, G, R.
                    float b = pixels[p], gr = pixels[p + 1], r = pixels[p + 2];
                    if (mode == ObjectPreprocess.YoloxBgrRaw)
                    {
                        buffer[idx] = b; buffer[plane + idx] = gr; buffer[2 * plane + idx] = r;
                    }
                    else
                    {
                        // Reordered to RGB in 0-1; with ImageNet normalization a full red 255
                        // becomes (1 − 0.485) / 0.229 ≈ 2.249.
                        float[] rgb = { r / 255f, gr / 255f, b / 255f };
                        for (int c = 0; c < 3; c++)
                            buffer[c * plane + idx] = mode == ObjectPreprocess.Rgb01ImageNet ? (rgb[c] - ImageNetMean[c]) / ImageNetStd[c] : rgb[c];
                    }
                }
            }
            return new DenseTensor<float>(buffer, new[] { 1, 3, size.h, size.w });
        }

        /// <summary>The model's fixed input height and width, or the default for dynamic axes.</summary>
        private static (int h, int w) InputSize(InferenceSession session, int fallback)
        {
            var dims = session.InputMetadata.Values.First().Dimensions;
            // [1, 3, 224, 224] gives (224, 224); a non-positive height or width, as dynamic axes
            // report, gives the fallback for both.
            return dims.Length == 4 && dims[2] > 0 && dims[3] > 0 ? (dims[2], dims[3]) : (fallback, fallback);
        }

        private static float[] Softmax(float[] logits)
        {
            // Subtracting the maximum keeps Exp from overflowing without changing the result; an
            // empty input gives an empty array.
            float max = logits.Length > 0 ? logits.Max() : 0f;
            var exp = logits.Select(v => MathF.Exp(v - max)).ToArray();
            float sum = exp.Sum();
            return exp.Select(v => v / sum).ToArray();
        }

        private static string SceneLabel(string line)
        {
            // "/a/abbey 0" → "abbey", "/b/bakery/shop 32" → "bakery/shop"; a plain line is kept whole.
            var m = Regex.Match(line.Trim(), @"^(\S+)\s+\d+$");
            // Only a trailing run of digits after whitespace is cut off, so a line such as "living
            // room" stays whole.
            string label = m.Success ? m.Groups[1].Value : line.Trim();
            return Regex.Replace(label, @"^/[a-z]/", "");
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // A second call returns at once. Afterwards IsInitialized is false, so inference
                // calls return empty results.
                if (_disposed) return;
                _disposed = true;
                _isInitialized = false;
                _sceneSession?.Dispose();
                _objectSession?.Dispose();
                _sceneSession = null;
                _objectSession = null;
            }
        }
    }
}
