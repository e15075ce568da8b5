// Stand-in for DlibDotNet (not served): the detectors, the pose predictor and the image
// functions that VideoCatalogService/src/FaceRecognition calls. Loading a model file that does
// not exist throws FileNotFoundException; everything that needs dlib's native engine throws
// NotSupportedException, because no native dlib is on these machines.
using System;
using System.Collections.Generic;
using System.IO;

namespace DlibDotNet
{
    internal static class NativeEngine
    {
        internal static NotSupportedException Missing(string member) =>
            new NotSupportedException($"DlibDotNet.{member} needs the native dlib engine, which this build does not have (DlibDotNet stand-in).");

        internal static void CheckModelFile(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException($"{path} is not found", path);
        }
    }

    public static class Dlib
    {
        public static FrontalFaceDetector GetFrontalFaceDetector() => throw NativeEngine.Missing("Dlib.GetFrontalFaceDetector");

        public static ChipDetails GetFaceChipDetails(FullObjectDetection det, uint size = 200, double padding = 0.2d) =>
            throw NativeEngine.Missing("Dlib.GetFaceChipDetails");

        public static Array<Matrix<T>> ExtractImageChips<T>(Matrix<T> image, IEnumerable<ChipDetails> chipLocations) where T : struct =>
            throw NativeEngine.Missing("Dlib.ExtractImageChips");

        public static void PyramidUp<T>(Matrix<T> image, PyramidDown pyramid, out Matrix<T> result) where T : struct =>
            throw NativeEngine.Missing("Dlib.PyramidUp");

        public static void PyramidUp<T>(Matrix<T> image) where T : struct => throw NativeEngine.Missing("Dlib.PyramidUp");

        public static void PyramidUp<TPyramid>(MatrixBase image, uint pyramidRate = 2) where TPyramid : PyramidDown =>
            throw NativeEngine.Missing("Dlib.PyramidUp");

        /// <summary>Makes dest a copy of src.</summary>
        public static void AssignImage<T>(Matrix<T> src, Matrix<T> dest) where T : struct
        {
            dest.Assign((T[])src.Data.Clone(), src.Rows, src.Columns);
        }

        /// <summary>Converts each element to T, e.g. float to double.</summary>
        public static Matrix<T> MatrixCast<T>(MatrixBase matrix) where T : struct
        {
            var data = new T[matrix.Rows * matrix.Columns];
            for (int i = 0; i < data.Length; i++) data[i] = (T)Convert.ChangeType(matrix.ElementAt(i), typeof(T));
            return new Matrix<T>(data, matrix.Rows, matrix.Columns);
        }
    }

    public sealed class FrontalFaceDetector : DlibObject
    {
        private FrontalFaceDetector() { }

        public void Operator<T>(Matrix<T> image, out IEnumerable<RectDetection> detections, double threshold = 0d) where T : struct =>
            throw NativeEngine.Missing("FrontalFaceDetector.Operator");
    }

    public sealed class RectDetection : DlibObject
    {
        public Rectangle Rect { get; set; }
    }

    public sealed class ShapePredictor : DlibObject
    {
        private ShapePredictor() { }

        public static ShapePredictor Deserialize(string path)
        {
            NativeEngine.CheckModelFile(path);
            throw NativeEngine.Missing("ShapePredictor.Deserialize");
        }

        public FullObjectDetection Detect<T>(Matrix<T> image, Rectangle rect) where T : struct =>
            throw NativeEngine.Missing("ShapePredictor.Detect");
    }

    public sealed class FullObjectDetection : DlibObject
    {
        private FullObjectDetection() { }
    }

    public sealed class ChipDetails : DlibObject
    {
        private ChipDetails() { }
    }

    public sealed class MModRect : DlibObject
    {
        public Rectangle Rect { get; set; }
    }

    public class PyramidDown : DlibObject
    {
        /// <summary>
        /// The rate n is ignored and nothing native is built, unlike DlibDotNet, where the
        /// constructor creates a native pyramid of that rate.
        /// </summary>
        public PyramidDown(uint n)
        {
        }

        public Rectangle RectDown(Rectangle rect, uint levels) => throw NativeEngine.Missing("PyramidDown.RectDown");

        public DRectangle RectDown(DRectangle rect, uint levels) => throw NativeEngine.Missing("PyramidDown.RectDown");
    }
}
