/*
 * Reads license details and the installation id from the Management Server database into the
 * manifest, and does nothing when that database is unavailable. A failed license query is only
 * logged and leaves LicenseInfo unchanged. A failed installation id query is logged and rethrown,
 * failing the strategy.
 */
using System;
using System.Threading.Tasks;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;

namespace Dratavo.IoT.Installer.Common.Services.Cloning;

internal class LicenseInfoAssembleStrategy : BaseInfoAssemblyStrategy
{
	public override string Name => "Connect License";

	public override async Task ExecuteAsync()
	{
		if (!Context.MsDbAvailable)
		{
			Log.Information("Skipping get license info");
			return;
		}

		try
		{
			var info = await SQLHelper.QueryLicenseInfoAsync(Context.MsConnStr, Context.CommonProductVersion);
			if (info != null)
			{
				Manifest.LicenseInfo = info;
				Log.Information("License for {LicenseDeviceLimit} devices, {LicenseStartDate} - {LicenseEndDate}",
					info.DeviceLimit, info.StartDate, info.EndDate);
			}
		}
		catch (Exception ex)
		{
			Log.Information(ex, "Failed to collect license information");
		}

		try
		{
			var id = await SQLHelper.QueryProductInformationInstallationIdAsync(Context.MsConnStr);
			Manifest.InstallationId = id;
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "Failed to collect installation id");
			throw;
		}
	}
}
