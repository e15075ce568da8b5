// Stand-in for the worker pool the client's folder pane stops on shutdown
// (FolderTree.xaml.cs: WorkerThreadPool.Instance.TerminateProcessing / WaitFinish), reached through
// its "using Jam.Video". The shell controls here read folders on the UI thread and start no
// background work, so there is nothing to stop or wait for.
namespace Jam.Video
{
    public class WorkerThreadPool
    {
        public static WorkerThreadPool Instance { get; } = new WorkerThreadPool();

        public void TerminateProcessing()
        {
        }

        public void WaitFinish()
        {
        }
    }
}
