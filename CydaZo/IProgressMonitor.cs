namespace CydaZo
{
    /// <summary>
    /// Shows the progress of an update run.
    /// </summary>
    public interface IProgressMonitor
    {
        void ProgressChanged(int percentage, ProgressState state);
    }
}
