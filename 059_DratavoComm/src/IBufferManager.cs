using System;

namespace Dratavo.Comm
{
    /// <summary>
    /// Buffer manager 
    /// </summary>
    public interface IBufferManager
    {
        /// <summary>
        /// Buffer size
        /// </summary>
        int BufferSize { get; }
        /// <summary>
        /// Take next buffer
        /// </summary>
        /// <returns></returns>
        ArraySegment<byte> Take();
        /// <summary>
        /// Take back buffer
        /// </summary>
        /// <param name="buffer">buffer</param>
        /// <returns></returns>
        bool Return(ArraySegment<byte> buffer);

        /// <summary>
        /// Clear
        /// </summary>
        void Clear();
    }
}
