// Stands in for Mvp.Xml's Mvp.Xml.XInclude.FatalResourceException: an xi:include whose resource
// cannot be loaded and that has no xi:fallback.
using System;

namespace Mvp.Xml.XInclude
{
    public class FatalResourceException : Exception
    {
        public FatalResourceException(string message) : base(message)
        {
        }

        public FatalResourceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
