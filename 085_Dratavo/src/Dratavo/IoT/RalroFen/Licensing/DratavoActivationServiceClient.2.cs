using System.ServiceModel;
using ActivationService = Dratavo.IoT.RalroFen.ActivationService;

namespace Dratavo.IoT.RalroFen.Licensing;

public interface IDratavoActivationServiceClient
{
    /// <summary>
    /// Registration code comes before installation id here, which is the reverse of the other
    /// service clients.
    /// </summary>
    Task<LicenseInformation> GetLicenseInformationAsync(string registrationCode, string installationId, string productVersion);
    Task<LicenseInformation> RegisterLicenseAsync(string registrationCode, string installationId, string productVersion);
    bool TryParseLicenseFile(string licenseFileData, out LicenseInformation licenseInformation);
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
