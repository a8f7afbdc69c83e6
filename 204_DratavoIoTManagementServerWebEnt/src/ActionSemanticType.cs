namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Binds actions with persistent attribute if needed 
/// </summary>
public enum ActionSemanticType
{
    /// <summary>
    /// Default
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Specifies that particular action should be bound with PersistentCommandResponseFileAttribute
    /// </summary>
    ProducesDataFile = 1,

    /// <summary>
    /// Specifies that particular action should be bound with PersistentCommandResponseFileAttribute and InstallableDataCommandResponseFileAttribute
    /// </summary>
    ProducesInstallableDataFile = 2,

    /// <summary>
    /// Uses for checkin command to identify that check-in files should be pulled
    /// </summary>
    CheckIn = 3,

    /// <summary>
    /// Download file action command
    /// </summary>
    DownloadFile = 4,

    /// <summary>
    /// Apply configuration action command
    /// </summary>
    ApplyConfiguration = 5,

    /// <summary>
    /// Identifies action which can deploy or regenerate/renew certificate
    /// </summary>
    CertificateGenerateDeployOrRenew = 6,

    /// <summary>
    /// Deploy certificate device Action 
    /// </summary>
    DeployCertificateDeviceAction = 7
}
