/*
 * Event data for one complete pipe message. The constructor rejects null with
 * ArgumentNullException and an empty string with ArgumentException, so message always holds text.
 */
using System;

namespace Dratavo.XTSocket.NamedPipes
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                if (message == null)
                {
                    throw new ArgumentNullException(nameof(message));
                }

                throw new ArgumentException("Empty string.", nameof(message));
            }

            this.message = message;
        }

        public string message { get; }
    }
}
