using System;
using System.DirectoryServices.Protocols;

namespace Dratavo.DirectoryServices;

/// <summary>
/// Provides timeout control in milliseconds for context operations.
/// </summary>
public interface ILdapTimeoutSettings
{
    /// <summary>
    /// Gets the value of the last host based timeout.
    /// </summary>
    TimeSpan OperationTimeout { get; }

    /// <summary>
    /// The amount of time UserGroupSID cache should live following the last access to it before it will expire
    /// </summary>
    TimeSpan UserGroupSidsCacheTimeout { get; }
    
    /// <summary>
    /// The amount of time cache should live before it expires
    /// </summary>
    public TimeSpan CacheExpiryTimeInHrs { get; }
}
