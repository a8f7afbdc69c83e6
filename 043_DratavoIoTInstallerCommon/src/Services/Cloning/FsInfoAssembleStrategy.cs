/*
 * Collects File Store data for the clone manifest. When the File Store database is available,
 * instances read from it with retry are merged into the manifest. Then ports, product version and
 * root folder are filled from the database, and the root gRPC, root WebApi and web-provided WebApi
 * certificates are assembled. Separately, if the FileStoreServiceV2 Windows service is installed
 * locally, its certificates are decrypted and exported to the backup. The local component is then
 * recorded under the ComponentId from its appsettings file.
 */
using System.Linq;
using System.Threading.Tasks;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;

namespace Dratavo.IoT.Installer.Common.Services.Cloning;

internal class FsInfoAssembleStrategy : BaseInfoAssemblyStrategy
{
	public override string Name => "File Store Services";

	public override async Task ExecuteAsync()
	{
		if (Context.FsDbAvailable)
		{
			var fsInstances = await Dratavo.IoT.Common.Retry.DoAsync(
				() => Dratavo.IoT.Common
					.SQLHelper.QueryFsInstancesInfoAsync(
						Context.FsConnStr, Context.CommonProductVersion),
				Context.RetryInterval);

			AddOrUpdateManifest(fsInstances, (fromManifest, fromDb) =>
			{
				fromManifest.ComponentId = fromDb.ComponentId;
				fromManifest.Fqdn = fromDb.Fqdn;
				// An HTTPS port of 0 is resolved later from the application config.
				fromManifest.HttpsPort = fromDb.HttpsPort;
			});

			// These helpers loop over every FsComponentInfo in the manifest, so they must follow
			// the merge to see the instances just read.
			await PopulateHttpPortAsync();
			await PopulateProductVersionAsync();
			await PopulateFileStoreRootFolderAsync();

			await CloneCertificateHelpers.AssembleCertAsync(Context, CertificateType.Root, Protocol.Grpc, ComponentType.FileStore, Context.FsConnStr);
			await CloneCertificateHelpers.AssembleCertAsync(Context, CertificateType.Root, Protocol.WebApi, ComponentType.FileStore, Context.FsConnStr);
			await CloneCertificateHelpers.AssembleCertAsync(Context, CertificateType.WebProvided, Protocol.WebApi, ComponentType.FileStore, Context.FsConnStr);
		}

		var windowsService = Context.InstalledServices.FirstOrDefault(x => x.ServiceName ==
			ServiceNamesEnum.FileStoreServiceV2.ToString());
		// Without the local service the strategy ends here, and the database-derived entries above
		// remain in the manifest.
		if (windowsService == null) return;

		// Decrypting the exported certificates needs the File Store data protector; without it the
		// strategy aborts with InvalidOperationException.
		var fsEncryptor = Context.InstallerEncryptor.DatabaseFsDataProtector
					  ?? throw new System.InvalidOperationException("FS data encryptor is not initialized");
		await CloneCertificateHelpers.DecryptAndExportCertsToBackupAsync(Context, ComponentType.FileStore, fsEncryptor);

		var config = Context.InstallerConfigs.ServiceConfigs[ServiceNamesEnum.FileStoreServiceV2];
		var path = config.AppSettingsDestinationPath;
		// The local entry is keyed by the ComponentId in the service's appsettings file. Without
		// that id it cannot be matched to a manifest entry, so only an error is logged.
		if (!InstallerExtras.TryGetComponentId(path, out var componentId))
		{
			Log.Error("FS is installed but ComponentId is missing in the appsettings file");
			return;
		}

		PopulateComponentAsWindowsService<FsComponentInfo>(componentId, windowsService);
	}

	private async Task PopulateHttpPortAsync()
	{
		var keys = new[] { "PortHttp", "PortHttps" };
		var d = await Dratavo.IoT.Common.Retry.DoAsync(
			() => Dratavo.IoT.Common.SQLHelper.GetApplicationConfigsFromDbAsync(
				Context.FsConnStr, keys), Context.RetryInterval);

		// Each port falls back to its default when its key is absent, empty or not an integer; for
		// example, PortHttp "abc" yields 4650.
		var httpPort = 4650;
		if (d.TryGetValue("PortHttp", out var s) && !string.IsNullOrEmpty(s))
		{
			if (!int.TryParse(s, out httpPort)) httpPort = 4650;
		}

		var httpsPort = 4646;
		if (d.TryGetValue("PortHttps", out var s1) && !string.IsNullOrEmpty(s1))
		{
			if (!int.TryParse(s1, out httpsPort)) httpsPort = 4646;
		}

		foreach (var fsInfo in Manifest.ConnectComponents.OfType<FsComponentInfo>())
		{
			fsInfo.HttpPort = httpPort;
			// The HTTP port is overwritten on every entry, but a nonzero HTTPS port from the
			// instance query is kept. For example, 4700 stays, while 0 becomes the configured
			// value or 4646.
			fsInfo.HttpsPort = fsInfo.HttpsPort == 0 ? httpsPort : fsInfo.HttpsPort;
		}
	}

	private async Task PopulateProductVersionAsync()
	{
		var s = await Dratavo.IoT.Common.Retry.DoAsync(
			() => Dratavo.IoT.Common.SQLHelper.QueryProductInformationVersionAsync(
				Context.FsConnStr), Context.RetryInterval);

		var pv = new ProductVersion(s);
		foreach (var fsInfo in Manifest.ConnectComponents.OfType<FsComponentInfo>())
		{
			fsInfo.ProductVersion = pv;
		}
	}

	private async Task PopulateFileStoreRootFolderAsync()
	{
		var s = await Dratavo.IoT.Common.Retry.DoAsync(
			() => Dratavo.IoT.Common.SQLHelper.GetApplicationConfigFromDbAsync(
				Context.FsConnStr, "RootFolderName"),
			Context.RetryInterval);

		// A null RootFolderName value falls back to the default File Store files path.
		Manifest.FileStoreRootPath = s ?? Paths.GetPathFileStoreFilesDefault();
	}
}
