namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// Provides a mechanism for declaring that an action produces an output stream of a particular semantic type.
/// Typically used to determine what downstram action or device capability can handle that stream
/// </summary>
public enum ActionSemanticType
{
    /// <summary>
    /// Unknown
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Produces an opaque stream that must be manually consumed
    /// </summary>
    ProducesDataFile = 1,

    /// <summary>
    /// Produces a stream that can be installed
    /// </summary>
    ProducesInstallableDataFile = 2,

    /// <summary>
    /// Starts a check-in action
    /// </summary>
    CheckIn = 3,

    /// <summary>
    /// Starts a download action
    /// </summary>
    DownloadFile = 4,

    /// <summary>
    /// Applies configuration
    /// </summary>
    ApplyConfiguration = 5,

    /// <summary>
    /// Generate and deploy certificates to devices.
    /// Similar to ApplyConfiguration but specific to certificate workflows.
    /// </summary>
    CertificateGenerateDeployOrRenew = 6,

    /// <summary>
    /// Device-action semantic: deploy a CA certificate PFX to a device.
    /// Accepts Certificate and Certificate_key args.
    /// </summary>
    DeployCertificateDeviceAction = 7
}
