using System.IO.Pipes;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Pipe
{
    /// <summary>
    /// Provides methods for reading and writing strings to a PipeStream.
    /// </summary>
    public interface IPipeStreamString
    {
        /// <summary>
        /// Initializes the PipeStreamString with the specified PipeStream.
        /// </summary>
        /// <param name="pipeStream">PipeStream to be used for reading and writing strings.</param>
        void Initialize(PipeStream pipeStream);

        /// <summary>
        /// Reads a string from the pipe stream.
        /// </summary>
        /// <returns>A task representing the asynchronous operation, which returns the string read from the pipe stream.</returns>
        Task<string> ReadString();

        /// <summary>
        /// Writes the specified string to the pipe stream.
        /// </summary>
        /// <param name="message">The string to write to the pipe stream.</param>
        /// <returns>A task representing the asynchronous write operation.</returns>
        Task WriteString(string message);
    }
}
