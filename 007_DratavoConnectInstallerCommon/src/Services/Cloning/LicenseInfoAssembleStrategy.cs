using System;
using System.Threading.Tasks;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

// Read license info from the Connect DB and populate the clone manifest
// This also include read InstallationId at the same time
internal class LicenseInfoAssembleStrategy : BaseInfoAssemblyStrategy
{
    public override string Name => "Connect License";

    /// <summary>
    /// Unlike the FS steps, these queries are made without retries.
    /// </summary>
    public override async Task ExecuteAsync()
    {
        if (!Context.MsDbAvailable)
        {
            Log.Information("Skipping get license info");
            return;
        }

        try
        {
            // A null result leaves any existing LicenseInfo in the manifest unchanged.
            var licenseInfo = await SQLHelper.QueryLicenseInfoAsync(Context.MsConnStr, Context.CommonProductVersion);
            if (licenseInfo != null)
            {
                Manifest.LicenseInfo = licenseInfo;
                Log.Information("License for {LicenseDeviceLimit} devices, {LicenseStartDate} - {LicenseEndDate}", licenseInfo.DeviceLimit, licenseInfo.StartDate, licenseInfo.EndDate);
            }
        }
        catch (Exception e)
        {
            // This is expected by an intentional design of the license table where, the license row is being deleted when it has expired
            // To keep it simple, we can re-use the install-time license key, created by the install/upgrade process earlier.
            //  This install time license MUST always be valid, unless user had already expired.
            //  If its expired, the user wont have been able to login, thus will not be able to perform backup
            Log.Information(e, "Failed to collect license information");
        }

        try
        {
            // Any failure here is rethrown and stops the step, unlike the license lookup above.
            var installationId = await SQLHelper.QueryProductInformationInstallationIdAsync(Context.MsConnStr);

            Manifest.InstallationId = installationId;
        }
        catch (Exception e)
        {
            // This is real exception, DB failed
            Log.Warning(e, "Failed to collect installation id");
            throw;
        }
    }
}
