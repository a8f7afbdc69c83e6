using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services.Licensing
{
    using System;

    /// <summary>
    /// Exception thrown when the license of a product blocked or expired.
    /// </summary>            
    internal class LicenseBlockedException : Exception
    {        
        /// <inheritdoc cref="LicenseBlockedException"/>
        public LicenseBlockedException()
        {
        }
    }
}
