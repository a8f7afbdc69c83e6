using System;

namespace Dratavo.SurfBrowser.WindowsModern.Pipe
{
    /// <summary>
    /// Carries one message (string) received from the pipe client or server.
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string message)
        {
            Message = message ?? throw new ArgumentNullException(nameof(message));
        }

        public string Message { get; }
    }
}
