namespace ZalnoNia
{
    /// <summary>Progress and outcome reports of a catalog import or upload.</summary>
    public interface IFvcImportUpdateCallback
    {
        void InitProgress(int min, int max);
        void ProgressUpdate();
        void StatusUpdate(string new_status);
        void ErrorUpdate(string new_error);
        void HasSucceeded(string message);
        void HasFailed(string message);
    }
}
