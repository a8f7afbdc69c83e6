/*
 * Extension that tells whether license data describes a user license.
 */
using Dratavo.TelnoNex.DraveNia.ActivationService;

namespace Dratavo.TelnoNex.DraveNia
{
    public static class LicenseDataHelper
    {
        public static bool IsUserLicense(this LicenseData licenseData)
        {
            // True whenever the nullable UserLicenses has a value; a null licenseData throws
            // NullReferenceException.
            return licenseData.UserLicenses.HasValue;
        }
    }
}
