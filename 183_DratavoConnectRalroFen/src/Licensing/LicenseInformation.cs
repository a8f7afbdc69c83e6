namespace Dratavo.Connect.RalroFen.Licensing;

using System;
using System.Runtime.Serialization;

/// <summary>
/// License information received by the licensing service.
/// </summary>
public class LicenseInformation
{
    /// <summary>
    /// Identifier of the activation record.
    /// </summary>
    public int ActivationId { get; set; }

    /// <summary>
    /// License. The license key.
    /// </summary>
    public string RegistrationCode { get; set; }

    /// <summary>
    /// Installation id.
    /// </summary>
    public Guid InstallationId { get; set; }

    /// <summary>
    /// Unique id.
    /// </summary>
    public int UniqueId { get; set; }

    /// <summary>
    /// Number of device licenses.
    /// </summary>
    public int DeviceLicenses { get; set; }

    /// <summary>
    /// The unit is the same as <see cref="DeviceLicenses"/>.
    /// </summary>
    public int PremiumDeviceLicenses { get; set; }

    /// <summary>
    /// The unit is the same as <see cref="DeviceLicenses"/>.
    /// </summary>
    public int DesktopDeviceLicenses { get; set; }

    /// <summary>
    /// The unit is the same as <see cref="DeviceLicenses"/>.
    /// </summary>
    public int IosDeviceLicenses { get; set; }

    /// <summary>
    /// The unit is the same as <see cref="DeviceLicenses"/>.
    /// </summary>
    public int AndroidDeviceLicenses { get; set; }

    /// <summary>
    /// The unit is the same as <see cref="DeviceLicenses"/>.
    /// </summary>
    public int BlackBerryDeviceLicenses { get; set; }

    /// <summary>
    /// The unit is the same as <see cref="DeviceLicenses"/>.
    /// </summary>
    public int PrinterDeviceLicenses { get; set; }

    /// <summary>
    /// The unit is the same as <see cref="DeviceLicenses"/>.
    /// </summary>
    public int ScannerDeviceLicenses { get; set; }

    /// <summary>
    /// The unit is the same as <see cref="DeviceLicenses"/>.
    /// </summary>
    public int HubScannerDeviceLicenses { get; set; }

    /// <summary>
    /// The unit is the same as <see cref="DeviceLicenses"/>.
    /// </summary>
    public int WindowsPhoneDeviceLicenses { get; set; }

    /// <summary>
    /// Number of server licenses.
    /// </summary>
    public int ServerLicenses { get; set; }

    /// <summary>
    /// The unit is the same as <see cref="DeviceLicenses"/>.
    /// </summary>
    public int LinuxDeviceLicenses { get; set; }

    /// <summary>
    /// Expiration date of license.
    /// </summary>
    public DateTime ServiceExpDate { get; set; }

    /// <summary>
    /// Delivery date of license.
    /// </summary>
    public DateTime DeliveryDate { get; set; }

    /// <summary>
    /// Indicates if this license is for trial purposes only.
    /// </summary>
    public bool IsTrial { get; set; }

    /// <summary>
    /// Indicates if this is a subscription license.
    /// </summary>
    public bool IsSubscription { get; set; }

    /// <summary>
    /// Product id.
    /// </summary>
    public int ProductId { get; set; }

    /// <summary>
    /// Maximum product version.
    /// </summary>
    public int MaxProductVersion { get; set; }

    /// <summary>
    /// Language for license.
    /// </summary>
    public int LanguageCode { get; set; }

    /// <summary>
    /// Decommission date of the license.
    /// </summary>
    public DateTime? DecommissionDate { get; set; }

    /// <summary>
    /// Number of devices per user license.
    /// </summary>
    public int? MaxDevicesPerUserLicense { get; set; }

    /// <summary>
    /// Number of user licenses.
    /// </summary>
    public int? UserLicenses { get; set; }

    /// <summary>
    /// ClearReports license.
    /// </summary>
    public string? ClearReportsLicense { get; set; }

    /// <summary>
    /// Asset reference id.
    /// </summary>
    public string? SFAssetReferenceId { get; set; }
}
