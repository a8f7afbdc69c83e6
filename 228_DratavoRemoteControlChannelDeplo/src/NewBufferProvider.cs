using Dratavo.Comm;

namespace Dratavo.RemoteControl.Channel.DeploymentServer
{
    /// <summary>
    /// <see cref="IBufferProvider"/> implementation that always allocates a new byte array.
    /// </summary>
    internal class NewBufferProvider : IBufferProvider
    {
        /// <inheritdoc />
        public byte[] GetBuffer(int length)
        {
            // Each call returns a new zero-filled array; a negative length throws
            // ArgumentOutOfRangeException.
            return new byte[length];
        }
    }
}
