/*
 * An exception type with three public ways to build it: with a fixed default message, with a
 * caller's message, or with a message plus an inner exception.
 */
using System;

namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    [Serializable]
    public class FileNotTrustedException : Exception
    {
        /// <summary>
        /// Without arguments the message is always the fixed text passed to the base class.
        /// </summary>
        public FileNotTrustedException()
            : base("File Not Trusted")
        {
        }

        public FileNotTrustedException(string msg)
            : base(msg)
        {
        }

        public FileNotTrustedException(string msg, Exception exception)
            : base(msg, exception)
        {
        }

        /// <summary>
        /// Binary serialization calls this constructor to rebuild the exception from stored data,
        /// as the Serializable attribute expects.
        /// </summary>
        protected FileNotTrustedException(System.Runtime.Serialization.SerializationInfo serializationInfo,
                                         System.Runtime.Serialization.StreamingContext streamingContext) :
                                             base(serializationInfo, streamingContext)
        {
        }
    }
}
