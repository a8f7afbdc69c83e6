namespace Dratavo.IoT.RalroFen.Licensing;

using System;
using System.Threading.Tasks;

/// <inheritdoc />
public class DisabledDratavoActivationServiceClient : IDratavoActivationServiceClient
{
    /// <summary>
    /// Returns a fixed, generous license without contacting any service. It has 1000000 device
    /// licenses, 1000 user licenses, a single server license, and a far-future expiry, so every
    /// feature check passes.
    /// </summary>
    public async Task<LicenseInformation> GetLicenseInformationAsync(string registrationCode, string installationId,
        string productVersion)
    {
        // Guid.Parse throws a FormatException if installationId is not a GUID, so callers must
        // still pass a well-formed id.
        return await Task.FromResult(new LicenseInformation
        {
            RegistrationCode = registrationCode,
            InstallationId = Guid.Parse(installationId),
            IsTrial = false,
            IsSubscription = true,
            ActivationId = 1,
            AndroidDeviceLicenses = 0,
            BlackBerryDeviceLicenses = 0,
            ClearReportsLicense = string.Empty,
            DesktopDeviceLicenses = 0,
            IosDeviceLicenses = 0,
            LinuxDeviceLicenses = 0,
            DeviceLicenses = 1000000,
            ScannerDeviceLicenses = 0,
            HubScannerDeviceLicenses = 0,
            PrinterDeviceLicenses = 0,
            WindowsPhoneDeviceLicenses = 0,
            ServerLicenses = 1,
            MaxDevicesPerUserLicense = default,
            UserLicenses = 1000,
            ServiceExpDate = new DateTime(2050, 1, 1),
            DeliveryDate = new DateTime(2019, 5, 1),
            DecommissionDate = default,
            MaxProductVersion = 15,
            PremiumDeviceLicenses = 0,
            UniqueId = 1,
            LanguageCode = 1
        });
    }

    /// <inheritdoc />
    public async Task<LicenseValidationResult> CheckLicenseAsync(string registrationCode)
    {
        // Every registration code is reported as a valid subscription with a fixed installation id
        // string, whatever code is passed in.
        return await Task.FromResult(new LicenseValidationResult
        {
            InstallationId = "DISABLED_LICENSE_INSTALLATION_ID",
            IsSubscription = true,
            IsTrial = false,
            LicenseState = LicenseStatus.Valid,
            ServiceExpiryDate = new DateTime(2050, 1, 1)
        });
    }

    /// <summary>
    /// Returns the same values as GetLicenseInformationAsync, so registering and then reading back
    /// yields identical data.
    /// </summary>
    public async Task<LicenseInformation> RegisterLicenseAsync(string registrationCode, string installationId,
        string productVersion)
    {
        return await Task.FromResult(new LicenseInformation
        {
            RegistrationCode = registrationCode,
            InstallationId = Guid.Parse(installationId),
            IsTrial = false,
            IsSubscription = true,
            ActivationId = 1,
            AndroidDeviceLicenses = 0,
            BlackBerryDeviceLicenses = 0,
            ClearReportsLicense = string.Empty,
            DesktopDeviceLicenses = 0,
            IosDeviceLicenses = 0,
            LinuxDeviceLicenses = 0,
            DeviceLicenses = 1000000,
            ScannerDeviceLicenses = 0,
            HubScannerDeviceLicenses = 0,
            PrinterDeviceLicenses = 0,
            WindowsPhoneDeviceLicenses = 0,
            ServerLicenses = 1,
            MaxDevicesPerUserLicense = default,
            UserLicenses = 1000,
            ServiceExpDate = new DateTime(2050, 1, 1),
            DeliveryDate = new DateTime(2019, 5, 1),
            DecommissionDate = default,
            MaxProductVersion = 15,
            PremiumDeviceLicenses = 0,
            UniqueId = 1,
            LanguageCode = 1
        });
    }

    /// <summary>
    /// The file content is ignored and the method always returns true.
    /// </summary>
    public bool TryParseLicenseFile(string licenseFileData, out LicenseInformation licenseInformation)
    {
        // A new random InstallationId is generated on each call, so two parses never return the
        // same id.
        licenseInformation = new LicenseInformation
        {
            RegistrationCode = "DISABLEDLICENSE",
            InstallationId = Guid.NewGuid(),
            IsTrial = false,
            IsSubscription = true,
            ActivationId = 1,
            AndroidDeviceLicenses = 0,
            BlackBerryDeviceLicenses = 0,
            ClearReportsLicense = string.Empty,
            DesktopDeviceLicenses = 0,
            IosDeviceLicenses = 0,
            LinuxDeviceLicenses = 0,
            DeviceLicenses = 1000000,
            ScannerDeviceLicenses = 0,
            HubScannerDeviceLicenses = 0,
            PrinterDeviceLicenses = 0,
            WindowsPhoneDeviceLicenses = 0,
            ServerLicenses = 1,
            MaxDevicesPerUserLicense = default,
            UserLicenses = 1000,
            ServiceExpDate = new DateTime(2050, 1, 1),
            DeliveryDate = new DateTime(2019, 5, 1),
            DecommissionDate = default,
            MaxProductVersion = 15,
            PremiumDeviceLicenses = 0,
            UniqueId = 1,
            LanguageCode = 1
        };
        return true;
    }
}
