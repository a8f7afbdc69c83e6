using System;

namespace Dratavo.DirectoryServices
{
    /// <summary>
    /// Raised for failures at the directory level, such as a root container that cannot be verified.
    /// </summary>
    public class DirectoryServiceException : Exception
    {
        public DirectoryServiceException(string message) : base(message)
        {
        }

        public DirectoryServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
