/*
 * Contract for getting license information for an installation, by lookup, by registration, or by
 * parsing license file text.
 */
using System.ServiceModel;
using ActivationService = Dratavo.Connect.RalroFen.ActivationService;

namespace Dratavo.Connect.RalroFen.Licensing;

public interface IDratavoActivationServiceClient
{
    Task<LicenseInformation> GetLicenseInformationAsync(string registrationCode, string installationId, string productVersion);
    Task<LicenseInformation> RegisterLicenseAsync(string registrationCode, string installationId, string productVersion);
    /// <summary>
    /// Follows the try pattern: the bool reports whether parsing worked, with the parsed result in
    /// the out parameter.
    /// </summary>
    bool TryParseLicenseFile(string licenseFileData, out LicenseInformation licenseInformation);
}
