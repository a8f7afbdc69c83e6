/*
 * Serializable exception for file errors whose constructors pass the message and any inner
 * exception straight to Exception.
 */
#region usedNamespaces

using System;
using System.Runtime.Serialization;

#endregion

namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    /// <summary>
    ///     Defines a FileErrorException used when there is an error with a file.
    /// </summary>
    [Serializable]
    public class FileErrorException : Exception
    {
        /// <summary>
        /// Supplies the fixed message "File Error" in place of the framework's default text.
        /// </summary>
        public FileErrorException() : base("File Error")
        {
        }

        public FileErrorException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public FileErrorException(string msg, Exception exception) : base(msg, exception)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data during deserialization.
        /// </summary>
        protected FileErrorException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
