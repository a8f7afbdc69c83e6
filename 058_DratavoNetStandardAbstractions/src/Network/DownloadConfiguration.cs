/*
 * Holds a download buffer size that is fixed at construction.
 */
namespace Dratavo.NetStandard.Abstractions.Network
{
    using System;

    public sealed class DownloadConfiguration
    {                                                                                  
        public long BufferSize { get; }                                                

        public DownloadConfiguration(long bufferSize)                                  
        {                                                                              
            // Zero or negative sizes throw ArgumentException, so any instance has a BufferSize of
            // at least 1.
            if (bufferSize <= 0) 
              throw new ArgumentException(nameof(bufferSize));
            this.BufferSize = bufferSize;                                              
        }                                                                              
    }                                                                                  
}
