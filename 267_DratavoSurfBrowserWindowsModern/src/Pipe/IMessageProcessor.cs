using System.Linq;

namespace Dratavo.SurfBrowser.WindowsModern.Pipe
{
    /// <summary>
    /// Controls whether messages received over the pipe connection are processed; starting and
    /// stopping do not open or close the connection.
    /// </summary>
    public interface IMessageProcessor
    {
        /// <summary>
        /// Stats processing the messages received from the pipe connection.
        /// </summary>
        void StartProcessing();

        /// <summary>
        /// Stops processing the messages received from the pipe connection.
        /// </summary>
        void StopProcessing();
    }
}
