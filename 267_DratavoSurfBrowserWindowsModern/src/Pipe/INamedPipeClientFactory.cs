namespace Dratavo.SurfBrowser.WindowsModern.Pipe
{
    /// <summary>
    /// Defines an interface for creating a Named Pipe client.
    /// </summary>
    public interface INamedPipeClientFactory
    {
        /// <summary>
        /// Creates and returns a new Named Pipe client instance.
        /// </summary>
        /// <returns>An instance of <see cref="INamedPipeClientStream"/>.</returns>
        INamedPipeClientStream CreatePipeStream();
    }
}
