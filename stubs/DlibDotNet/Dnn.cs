// Stand-in for DlibDotNet.Dnn (not served): the two networks that
// VideoCatalogService/src/FaceRecognition/DlibFaceEngine.cs loads (MMOD face detector, ResNet
// face encoder) and their output list. A missing model file throws FileNotFoundException; loading
// or running a network needs dlib's native engine and throws NotSupportedException.
using System.Collections;
using System.Collections.Generic;

namespace DlibDotNet.Dnn
{
    public sealed class LossMmod : DlibObject
    {
        private LossMmod() { }

        public static LossMmod Deserialize(string path, int networkType = 0)
        {
            NativeEngine.CheckModelFile(path);
            throw NativeEngine.Missing("Dnn.LossMmod.Deserialize");
        }

        public OutputLabels<IEnumerable<MModRect>> Operator<T>(Matrix<T> image, ulong batchSize = 128) where T : struct =>
            throw NativeEngine.Missing("Dnn.LossMmod.Operator");
    }

    public sealed class LossMetric : DlibObject
    {
        private LossMetric() { }

        public static LossMetric Deserialize(string path, int networkType = 0)
        {
            NativeEngine.CheckModelFile(path);
            throw NativeEngine.Missing("Dnn.LossMetric.Deserialize");
        }

        public OutputLabels<Matrix<float>> Operator<T>(IEnumerable<Matrix<T>> images, ulong batchSize = 128) where T : struct =>
            throw NativeEngine.Missing("Dnn.LossMetric.Operator");
    }

    public sealed class OutputLabels<T> : DlibObject, IEnumerable<T>
    {
        private OutputLabels() { }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)System.Array.Empty<T>()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
