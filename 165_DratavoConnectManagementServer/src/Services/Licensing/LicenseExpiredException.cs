using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services.Licensing
{
    using System;

    /// <summary>
    /// Exception thrown when the license of a product is expired.
    /// </summary>
    public class LicenseExpiredException : Exception
    {
        /// <inheritdoc cref="LicenseExpiredException"/>
	    public LicenseExpiredException()
        {
        }
    }
}
