/*
 * Public exception type that adds no fields, properties or message beyond the base Exception.
 */
using System;

namespace Dratavo.IoT.ManagementServer.Services.Licensing
{
    public class LicenseExpiredException : Exception
    {
        public LicenseExpiredException()
        {
        }
    }
}
