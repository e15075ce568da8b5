/*
 * Loads dlib face models from one directory and turns a Bitmap into a packed RGB matrix that the
 * detection and embedding methods can use. The constructor checks that the directory and every
 * model file exist before it deserializes anything. FaceLocations runs either the built-in HOG
 * detector or the CNN detector on an optionally upsampled copy of the image. It then maps each
 * rectangle back to the original scale and clamps it to the image edges. FaceEncodings takes such
 * locations, predicts landmarks, aligns a chip per face and runs the embedding network on all
 * chips at once. Dispose releases the native models.
 */
using DlibDotNet;
using DlibDotNet.Dnn;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ModelDlib = DlibDotNet.Dlib;
using Rectangle = DlibDotNet.Rectangle;

namespace VideoCatalogService.FaceRecognition;

/// <summary>
/// Wraps DlibDotNet's HOG frontal-face detector, the CNN (MMOD) face detector, the 5-point
/// pose predictor, and the dlib_face_recognition_resnet_model_v1 embedding network.
/// One instance holds the models until it is disposed.
/// </summary>
internal sealed class DlibFaceEngine : IDisposable
{
    /// <summary>
    /// Each file name is joined to the directory given to Create, and the constructor throws
    /// FileNotFoundException if that file is absent.
    /// </summary>
    public const string PosePredictor5PointFile = "shape_predictor_5_face_landmarks.dat";
    public const string FaceRecognitionModelFile = "dlib_face_recognition_resnet_model_v1.dat";

    /// <summary>CNN-based (MMOD) face detector model file.</summary>
    public const string CnnFaceDetectorFile = "mmod_human_face_detector.dat";

    /// <summary>
    /// The HOG detector is built in and needs no file; the other three fields are read from disk in
    /// the constructor.
    /// </summary>
    private readonly FrontalFaceDetector _hogDetector;
    private readonly ShapePredictor _posePredictor5Point;
    private readonly LossMmod _cnnFaceDetector;
    private readonly LossMetric _faceEncoder;

    /// <summary>
    /// All existence checks run before any model is loaded, so a missing file fails fast without
    /// deserializing the earlier models.
    /// </summary>
    private DlibFaceEngine(string directory)
    {
        if (!Directory.Exists(directory)) throw new DirectoryNotFoundException(directory);

        string posePredictorPath = Path.Combine(directory, PosePredictor5PointFile);
        if (!File.Exists(posePredictorPath)) throw new FileNotFoundException(posePredictorPath);

        string cnnDetectorPath = Path.Combine(directory, CnnFaceDetectorFile);
        if (!File.Exists(cnnDetectorPath)) throw new FileNotFoundException(cnnDetectorPath);

        string faceModelPath = Path.Combine(directory, FaceRecognitionModelFile);
        if (!File.Exists(faceModelPath)) throw new FileNotFoundException(faceModelPath);

        _hogDetector = ModelDlib.GetFrontalFaceDetector();
        _posePredictor5Point = ShapePredictor.Deserialize(posePredictorPath);
        _cnnFaceDetector = LossMmod.Deserialize(cnnDetectorPath, 0);
        _faceEncoder = LossMetric.Deserialize(faceModelPath, 0);
    }

    /// <summary>
    /// Create is the only way to construct an instance, so every constructor exception comes out of
    /// this call.
    /// </summary>
    public static DlibFaceEngine Create(string directory) => new(directory);

    /// <summary>
    /// Loads an existing <see cref="Bitmap"/> as DlibDotNet's RGB matrix.
    /// </summary>
    public static FaceImage LoadImage(Bitmap bitmap)
    {
        if (bitmap is null) throw new ArgumentNullException(nameof(bitmap));

        int width = bitmap.Width;
        int height = bitmap.Height;
        PixelFormat format = bitmap.PixelFormat;
        // Only 24-bit and 32-bit layouts are accepted, and any other format throws before the
        // bitmap is locked. In the 32-bit cases the fourth byte is read but never copied.
        int bytesPerPixel = format switch
        {
            PixelFormat.Format24bppRgb => 3,
            PixelFormat.Format32bppRgb or PixelFormat.Format32bppArgb => 4,
            _ => throw new ArgumentOutOfRangeException(nameof(bitmap), $"The specified {nameof(PixelFormat)} is not supported.")
        };

        BitmapData? view = null;
        try
        {
            // The bitmap is locked in its own pixel format so that no conversion happens and the
            // bytes match bytesPerPixel. The outer finally unlocks it even if copying throws.
            view = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, format);
            int stride = view.Stride;
            // Stride can be larger than width × bytesPerPixel because of row padding, so each
            // whole row is copied and only the first width pixels are read from it.
            var rowBuffer = new byte[stride];
            // The output is packed with no padding: 3 bytes per pixel, with row y starting at y ×
            // width × 3. A 640×480 image gives 921,600 bytes.
            var matrixData = new byte[width * height * 3];

            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(IntPtr.Add(view.Scan0, y * stride), rowBuffer, 0, stride);
                int dst = y * width * 3;
                for (int x = 0; x < width; x++)
                {
                    // Bitmap stores BGR(A); dlib's RgbPixel expects R, G, B in order.
                    matrixData[dst + x * 3 + 0] = rowBuffer[x * bytesPerPixel + 2];
                    matrixData[dst + x * 3 + 1] = rowBuffer[x * bytesPerPixel + 1];
                    matrixData[dst + x * 3 + 2] = rowBuffer[x * bytesPerPixel + 0];
                }
            }

            // The array is pinned so its address stays fixed while the Matrix is built from that
            // pointer with a row stride of width × 3. The pin is released once the FaceImage has
            // been created.
            var handle = GCHandle.Alloc(matrixData, GCHandleType.Pinned);
            try
            {
                var matrix = new Matrix<RgbPixel>(handle.AddrOfPinnedObject(), height, width, width * 3);
                return new FaceImage(matrix);
            }
            finally
            {
                handle.Free();
            }
        }
        finally
        {
            if (view is not null) bitmap.UnlockBits(view);
        }
    }

    /// <summary>
    /// Returns face rectangles ordered left,top,right,bottom, clamped to the image.
    /// </summary>
    public Location[] FaceLocations(FaceImage image, int numberOfTimesToUpsample, Model model)
    {
        if (image is null) throw new ArgumentNullException(nameof(image));

        // Any model value other than Cnn selects the HOG detector.
        List<Rectangle> detections = model == Model.Cnn
            ? RunCnnDetector(image.Matrix, numberOfTimesToUpsample)
            : RunHogDetector(image.Matrix, (uint)numberOfTimesToUpsample);

        // Both detectors return rectangles in original-image coordinates, and TrimBound then clips
        // each one to the image.
        return detections
            .Select(rect => TrimBound(rect, image.Width, image.Height))
            .ToArray();
    }

    /// <summary>
    /// Extracts 128-d face embeddings for each known face location:
    /// pose predict, align-to-150px chip, then run the ResNet network on the RGB chip.
    /// </summary>
    public double[][] FaceEncodings(FaceImage image, IEnumerable<Location> knownFaceLocations)
    {
        if (image is null) throw new ArgumentNullException(nameof(image));
        if (knownFaceLocations is null) throw new ArgumentNullException(nameof(knownFaceLocations));

        var fullObjectDetections = new List<FullObjectDetection>();
        var chipDetails = new List<ChipDetails>();
        var chips = new List<Matrix<RgbPixel>>();

        try
        {
            // Detections, chip details and chips are all built in the order of the given
            // locations.
            foreach (Location location in knownFaceLocations)
            {
                // A Location is passed as left, top, right, bottom, which is the argument order of
                // dlib's Rectangle constructor.
                var rect = new Rectangle(location.Left, location.Top, location.Right, location.Bottom);
                fullObjectDetections.Add(_posePredictor5Point.Detect(image.Matrix, rect));
            }

            // When there are no locations the method returns an empty array without aligning chips
            // or running the network.
            if (fullObjectDetections.Count == 0) return Array.Empty<double[]>();

            foreach (FullObjectDetection detection in fullObjectDetections)
            {
                // Each face is aligned from its five landmarks into a 150-pixel chip with 0.25
                // padding.
                chipDetails.Add(ModelDlib.GetFaceChipDetails(detection, 150, 0.25));
            }

            using var alignedChips = ModelDlib.ExtractImageChips<RgbPixel>(image.Matrix, chipDetails);
            // The chips are kept in the chips list so that the finally block disposes each one.
            chips.AddRange(alignedChips);

            var encodings = new List<double[]>(chips.Count);
            using OutputLabels<Matrix<float>> representations = _faceEncoder.Operator(chips, 16);
            foreach (Matrix<float> representation in representations)
            {
                // The network's output blob is float; widen to double.
                using Matrix<double> representationDouble = ModelDlib.MatrixCast<double>(representation);
                encodings.Add(representationDouble.ToArray());
            }

            return encodings.ToArray();
        }
        finally
        {
            // The native objects created here are released whether the method returns normally,
            // returns early or throws.
            foreach (Matrix<RgbPixel> chip in chips) chip.Dispose();
            foreach (ChipDetails details in chipDetails) details.Dispose();
            foreach (FullObjectDetection detection in fullObjectDetections) detection.Dispose();
        }
    }

    private List<Rectangle> RunHogDetector(Matrix<RgbPixel> matrix, uint upsamplingAmount)
    {
        var results = new List<Rectangle>();

        // With no upsampling the detector runs on the image itself, and its rectangles need no
        // rescaling.
        if (upsamplingAmount == 0)
        {
            _hogDetector.Operator(matrix, out IEnumerable<RectDetection> detectedFaces, 0);
            RectDetection[] detections = detectedFaces.ToArray();
            foreach (RectDetection detection in detections)
            {
                results.Add(detection.Rect);
                detection.Dispose();
            }
            return results;
        }

        using var pyramid = new PyramidDown(2);
        Matrix<RgbPixel>? upsampled = null;
        try
        {
            // The first PyramidUp writes into a new matrix, so the caller's image is left
            // unchanged. Each further call enlarges that copy in place, giving upsamplingAmount
            // doublings in all; for example, an amount of 2 turns 320×240 into about 1280×960.
            ModelDlib.PyramidUp(matrix, pyramid, out upsampled);
            uint remaining = upsamplingAmount - 1;
            while (remaining-- > 0) ModelDlib.PyramidUp(upsampled);

            _hogDetector.Operator(upsampled, out IEnumerable<RectDetection> detectedFaces, 0);
            RectDetection[] detections = detectedFaces.ToArray();
            foreach (RectDetection detection in detections)
            {
                // RectDown maps each rectangle back through the same number of levels, so its
                // coordinates refer to the original image.
                results.Add(pyramid.RectDown(detection.Rect, upsamplingAmount));
                detection.Dispose();
            }
        }
        finally
        {
            upsampled?.Dispose();
        }

        return results;
    }

    private List<Rectangle> RunCnnDetector(Matrix<RgbPixel> srcMatrix, int upsampleNumTimes)
    {
        var results = new List<Rectangle>();

        using var pyramid = new PyramidDown(2);
        // The source is copied into tmpMatrix and upsampled there, so the input is untouched; with
        // zero passes the copy stays at the original size.
        using var tmpMatrix = new Matrix<RgbPixel>();

        ModelDlib.AssignImage(srcMatrix, tmpMatrix);
        int remaining = upsampleNumTimes;
        while (remaining-- > 0) ModelDlib.PyramidUp<PyramidDown>(tmpMatrix, 2);

        using OutputLabels<IEnumerable<MModRect>> rets = _cnnFaceDetector.Operator(tmpMatrix, 128);
        foreach (MModRect rect in rets.First())
        {
            // Each rectangle is scaled down through upsampleNumTimes levels in double precision,
            // then truncated to int.
            DRectangle converted = pyramid.RectDown(new DRectangle(rect.Rect), (uint)upsampleNumTimes);
            results.Add(new Rectangle((int)converted.Left, (int)converted.Top, (int)converted.Right, (int)converted.Bottom));
            rect.Dispose();
        }

        return results;
    }

    /// <summary>
    /// Left and top are raised to at least 0, and right and bottom are lowered to at most the width
    /// and height. For example, (-5, 10, 700, 200) on a 640×480 image becomes (0, 10, 640, 200).
    /// </summary>
    private static Location TrimBound(Rectangle rect, int width, int height) =>
        new(Math.Max(rect.Left, 0), Math.Max(rect.Top, 0), Math.Min(rect.Right, width), Math.Min(rect.Bottom, height));

    /// <summary>
    /// After Dispose the native models are released, and none of the detection or encoding methods
    /// can be used.
    /// </summary>
    public void Dispose()
    {
        _posePredictor5Point?.Dispose();
        _cnnFaceDetector?.Dispose();
        _faceEncoder?.Dispose();
        _hogDetector?.Dispose();
    }
}
