using System;

namespace Dratavo.CertificateManagement.Model;

/// <summary>
///     Defines the base class for SCEP Configuration for a particular certification authority.
/// </summary>
public class ScepConfiguration
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ScepConfiguration" /> class.
    /// </summary>
    public ScepConfiguration()
    {
        // Client management is on by default.
        UseClient = true;
    }

    /// <summary>
    ///     Gets or sets the service URL for SCEP enrollment.
    /// </summary>
    /// <value>
    ///     The service URL.
    /// </value>
    public Uri ServiceUrl { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether to use client management for enrollment.
    /// </summary>
    /// <value>
    ///     A value indicating whether to use client management for enrollment.
    /// </value>
    public bool UseClient { get; set; }

    /// <summary>
    /// A value indicating the number of seconds for a retry timeout value.
    /// </summary>
    public int RetryTimeout { get; set; }

    /// <summary>
    /// A value indicating the max number of retries per request.
    /// </summary>
    public int MaxRetries { get; set; }
}
