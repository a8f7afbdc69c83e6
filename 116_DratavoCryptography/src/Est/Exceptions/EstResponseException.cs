using System;

namespace Dratavo.Cryptography.Est.Exceptions
{
    /// <summary>
    /// Thrown when the EST server returns a non-success status or an empty certificate reply.
    /// </summary>
    public class EstResponseException : Exception
    {
        public EstResponseException(string message) : base(message)
        {

        }
    }
}
