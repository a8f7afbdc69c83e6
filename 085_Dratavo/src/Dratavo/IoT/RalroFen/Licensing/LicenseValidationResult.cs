namespace Dratavo.IoT.RalroFen.Licensing;

using System;
using System.Runtime.Serialization;

/// <summary>
/// License validation result received by the licensing service.
/// </summary>
public class LicenseValidationResult
{
    /// <summary>
    /// Undocumented extension data. <see cref="ExtensionDataObject"/>
    /// </summary>
    public ExtensionDataObject? ExtensionData { get; set; }

    /// <summary>
    /// The installation ID.
    /// </summary>
    public string InstallationId { get; set; }

    /// <summary>
    /// Specifies whether the license is valid for subscription.
    /// </summary>
    public bool IsSubscription { get; set; }

    /// <summary>
    /// Specifies whether the license is valid for trial.
    /// </summary>
    public bool IsTrial { get; set; }

    /// <summary>
    /// Returns the general license status.
    /// </summary>
    public LicenseStatus LicenseState { get; set; }

    /// <summary>
    /// Returns the license expiry date.
    /// </summary>
    public DateTime ServiceExpiryDate { get; set; }
}

/// <summary>
/// Members and their order match the service's LicenseState (0, 1, 2), so keep the two enums
/// aligned.
/// </summary>
public enum LicenseStatus
{
    Valid,
    Blocked,
    Expired
}

public enum LicenseType
{
    NONE,
    TRIAL,
    SUBSCRIPTION
}
