#region usedNamespaces

using System;
using System.Runtime.Serialization;

#endregion

namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    /// <summary>
    ///     Custom <see cref="Exception"/> that is thrown for exceptions involving the <see cref="System.IO.Compression.ZipArchive"/> class.
    /// </summary>
    [Serializable]
    public class ZipArchiveException : Exception
    {
        public ZipArchiveException()
        {
        }

        public ZipArchiveException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException.
        /// </summary>
        public ZipArchiveException(string message, Exception exception) : base(message, exception)
        {
        }

        /// <summary>
        /// Lets the Serializable exception be rebuilt on deserialization; without this constructor,
        /// deserializing it throws.
        /// </summary>
        protected ZipArchiveException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
