using System;
using Microsoft.Extensions.Configuration;
using Dratavo.DirectoryServices;

namespace Dratavo.CloudLink.GrpcServer.Services.DirectoryServices
{
    /// <summary>
    /// LDAP timeouts from appsettings.json (LdapOperationTimeoutInSeconds, UserGroupSidsCacheTimeoutInMinutes,
    /// CacheExpiryTimeInHrs); unset values take the defaults.
    /// </summary>
    public sealed class LdapTimeoutSettings(IConfiguration configuration) : ILdapTimeoutSettings
    {
        /// <summary>
        /// Values are read on every access, so reloaded configuration takes effect. They are
        /// doubles, e.g. 0.5 gives 500 ms.
        /// </summary>
        public TimeSpan OperationTimeout => TimeSpan.FromSeconds(configuration.GetValue("LdapOperationTimeoutInSeconds", 30d));

        public TimeSpan UserGroupSidsCacheTimeout => TimeSpan.FromMinutes(configuration.GetValue("UserGroupSidsCacheTimeoutInMinutes", 10d));

        public TimeSpan CacheExpiryTimeInHrs => TimeSpan.FromHours(configuration.GetValue("CacheExpiryTimeInHrs", 12d));
    }
}
