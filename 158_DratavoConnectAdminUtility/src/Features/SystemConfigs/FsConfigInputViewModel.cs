using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

using Avalonia.Platform.Storage;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using FluentAvalonia.UI.Controls;

using Serilog;

using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class FsConfigInputViewModel : ViewModelBase
{
    /// <summary>
    /// Resolves the declaring type once for the logger context.
    /// </summary>
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// Gets or sets a value indicating whether incoming configuration files should override
    /// the existing FQDN, node id, and bound certificates.
    /// </summary>
    [ObservableProperty]
    private bool _overwriteNetworkInfo;

    /// <summary>
    /// Gets or sets the Http FQDN of the store node.
    /// </summary>
    [ObservableProperty][CustomRequired][ForbidLoopback][NotifyDataErrorInfo] private string _httpAddress;

    /// <summary>
    /// Gets or sets the Http port number of the store node.
    /// </summary>
    [ObservableProperty][CustomRequired][Range(1, 65535)] private int _httpPort;

    /// <summary>
    /// Gets or sets the Https port number of the store node.
    /// </summary>
    [ObservableProperty][CustomRequired][Range(1, 65535)] private int _httpsPort;

    /// <summary>
    /// Gets or sets the FQDN of the target instance.
    /// </summary>
    [ObservableProperty][CustomRequired][ForbidLoopback][NotifyDataErrorInfo] private string _instanceFqdn;

    /// <summary>
    /// Gets or sets the file store location of the store node.
    /// </summary>
    [ObservableProperty][CustomRequired][NotifyDataErrorInfo] private string _fileStoreLocation;

    [ObservableProperty][CustomRequired][ForbidLoopback][NotifyDataErrorInfo] private string _lsHost;
    [ObservableProperty][CustomRequired][Range(1, 65535)] private int _lsPort;
    /// <summary>
    /// Kept in step with HttpCert.Mode so the view can switch which certificate fields it shows.
    /// </summary>
    [ObservableProperty] private ServerCertificateMode? selectedCertMode;

    private DialogService DialogService { get; }

    public X509Certificate2? ConnectRoot { get; set; }
    public CertificateImportAndBindInfo? RootCert { get; set; }
    public CertificateImportAndBindInfo? HttpCert { get; set; }

    public FsConfigInputViewModel(DialogService dialogService)
    {
        DialogService = dialogService;
    }

    [RelayCommand]
    private async Task BrowseFileStorePathAsync()
    {
        // The current value is widened with the connect root first so the picker opens inside it;
        // a folder that cannot be resolved gives no suggested start.
        var startLocationInRoot = await App.MainWindow!.StorageProvider.TryGetFolderFromPathAsync(new Uri(LocalSettings.Paths.AddConnectRootIfMisssing(FileStoreLocation)));

        var options = new FolderPickerOpenOptions
        {
            Title = App.Translation("Fs_ChooseRootFolder_Title"),
            SuggestedStartLocation = startLocationInRoot,
            AllowMultiple = false
        };

        var results = await App.MainWindow!.StorageProvider.OpenFolderPickerAsync(options);

        // when user picks a folder, this list will have an item in it
        // otherwise, when user cancels, this list will be empty
        if (results.Count > 0)
        {
            //getting the path to be consumed by Installer. It has to be converted.
            var path = results[0].TryGetLocalPath();
            // The picked path is made to sit under the connect root and then turned into a UNC
            // path, the same form Prefill stores, so both ways of filling the field agree.
            var acceptedPath = LocalSettings.Paths.AddConnectRootIfMisssing(path);
            var localPath = Pathing.GetUNCPath(acceptedPath);
            FileStoreLocation = localPath;
        }
    }

    [RelayCommand]
    private async Task SelectCertificateAsync()
    {
        // All three come only from Prefill, and Prefill leaves RootCert and HttpCert null when
        // either bind entry is missing, so the dialog cannot open before a complete prefill.
        if (ConnectRoot is null || RootCert is null || HttpCert is null)
        {
            var message = App.Translation("Common_InvalidState");
            await DialogService.ShowErrorMessageBoxAsync(message, null);
            return;
        }

        var dialogPayload = new SelectFsCertificateViewModel(DialogService, ConnectRoot, RootCert, HttpCert)
        {
            Title = App.Translation("Fs_SelectCertTitle"),
            Subtitle = App.Translation("Fs_SelectCertSubtitle")
        };

        await DialogService.ShowContentDialogAsync(dialogPayload.Title, dialogPayload);

        // Read back after the dialog closes because the dialog is given HttpCert itself, so a mode
        // chosen there shows up on this object.
        SelectedCertMode = HttpCert.Mode; // Cert display depends on selected mode
    }

    public void Prefill(InstallerConfigs configs)
    {
        var fsCfg = configs.ServiceConfigs[Common.Installer.ServiceNamesEnum.SOTICONNECTFSS];

        this.InstanceFqdn = configs.InstanceHostName;

        // The lookups by key throw if the installer configuration has no such override, before any
        // later field is set.
        this.FileStoreLocation = Pathing.GetUNCPath(fsCfg.ConfigInDbOverrides["RootFolderName"]);
        this.HttpAddress = fsCfg.ConfigInDbOverrides["HostName"];
        // An unparsable port keeps the current value instead of setting zero, so Range(1, 65535)
        // still judges what the user sees.
        if (int.TryParse(fsCfg.ConfigInDbOverrides["PortHttp"], out int parsedHttpPort))
        {
            this.HttpPort = parsedHttpPort;
        }

        if (int.TryParse(fsCfg.ConfigInDbOverrides["PortHttps"], out int parsedHttpsPort))
        {
            this.HttpsPort = parsedHttpsPort;
        }

        this.LsHost = fsCfg.LogServiceIp;

        if (int.TryParse(fsCfg.LogServicePort, out int parsedLsPort))
        {
            this.LsPort = parsedLsPort;
        }

        this.ConnectRoot = configs.ImportedRootCertificatePfx;

        var rootBindInfo = fsCfg.CertificatesToImport.FirstOrDefault(x => x.IsCustomRoot);
        // The first entry not flagged as custom root is taken as the HTTP certificate; any further
        // entries are ignored.
        var httpBindInfo = fsCfg.CertificatesToImport.FirstOrDefault(x => !x.IsCustomRoot);

        // Returning here leaves RootCert, HttpCert and SelectedCertMode as they were, while the
        // host, port, folder and root certificate fields above are already filled.
        if (rootBindInfo is null)
        {
            Log.Warning("Missing Root cert bind info from Installer Configs. Prefilling is not possible");
            return;
        }

        if (httpBindInfo is null)
        {
            Log.Warning("Missing Server cert bind info from Installer Configs. Prefilling is not possible");
            return;
        }

        this.RootCert = rootBindInfo;
        this.HttpCert = httpBindInfo;

        this.SelectedCertMode = HttpCert.Mode; // Cert display depends on selected mode
    }
}
