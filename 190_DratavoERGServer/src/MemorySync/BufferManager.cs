using System.Net.Sockets;

namespace Dratavo.ERG.Server.MemorySync
{
    /// <summary>
    /// One large buffer cut into equal slices, one per pooled SocketAsyncEventArgs.
    /// </summary>
    public class BufferManager
    {
        private readonly int m_numBytes;
        private readonly int m_bufferSize;
        private byte[] m_buffer;
        private int m_currentIndex;

        public BufferManager(int totalBytes, int bufferSize)
        {
            m_numBytes = totalBytes;
            m_bufferSize = bufferSize;
        }

        public void InitBuffer()
        {
            m_buffer = new byte[m_numBytes];
            m_currentIndex = 0;
        }

        /// <summary>
        /// Gives the event the next free slice; false when all slices are taken.
        /// </summary>
        public bool SetBuffer(SocketAsyncEventArgs args)
        {
            if (m_numBytes - m_bufferSize < m_currentIndex)
            {
                return false;
            }
            args.SetBuffer(m_buffer, m_currentIndex, m_bufferSize);
            m_currentIndex += m_bufferSize;
            return true;
        }
    }
}
