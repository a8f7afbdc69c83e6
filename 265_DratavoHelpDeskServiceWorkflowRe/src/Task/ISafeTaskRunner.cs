namespace Dratavo.HelpDesk.Framework.Task
{
    using System.Threading.Tasks;

    /// <summary>
    /// Lets work run on without being waited for, without its failure going unnoticed.
    /// </summary>
    public interface ISafeTaskRunner
    {
        /// <summary>
        /// Returns at once; a failure of the task is logged.
        /// </summary>
        Task RunAsync(Task task);
    }
}
