namespace Dratavo.HelpDesk.Framework.Task
{
    using System.Threading.Tasks;
    using log4net;

    /// <summary>
    /// Runs work nobody waits for, logging its failure.
    /// </summary>
    public class SafeTaskRunner : ISafeTaskRunner
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SafeTaskRunner));

        public Task RunAsync(Task task)
        {
            return task.ContinueWith(t => Log.Error("A task run in the background failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
