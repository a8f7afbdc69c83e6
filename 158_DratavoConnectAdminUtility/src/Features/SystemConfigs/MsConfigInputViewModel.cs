/*
 * Holds the inputs of an MS configuration form: instance and cluster FQDNs, a cluster port and an
 * HTTPS certificate choice, each checked through validation attributes. Prefill copies these
 * values from InstallerConfigs. SelectCertificateAsync needs the two certificate objects that
 * Prefill sets, then opens a dialog on them.
 */
using Avalonia.Controls;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.AdminUtility.Dialog;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Connect.AdminUtility.Validators;
using System.ComponentModel.DataAnnotations;
using Serilog;
using Dratavo.Connect.Common.Logging;
using System.Reflection;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.UserInteraction;
using System.Linq;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class MsConfigInputViewModel : ViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private DialogService DialogService { get; }

    public X509Certificate2 RootCert { get; set; }

    public CertificateImportAndBindInfo HttpCert { get; set; }

    [ObservableProperty]
    [CustomRequired]
    [ForbidLoopback]
    [NotifyDataErrorInfo]
    private string _instanceFqdn;

    [ObservableProperty]
    [ForbidLoopback]
    [NotifyDataErrorInfo]
    private string _cluserFqdn;

    /// <summary>
    /// The Range check rejects the int default of 0, so the field is invalid until Prefill or the
    /// user sets a port.
    /// </summary>
    [ObservableProperty]
    [CustomRequired]
    [Range(1, 65535)]
    [NotifyDataErrorInfo]
    private int _clusterPort;

    /// <summary>
    /// Null until Prefill or SelectCertificateAsync copies HttpCert.Mode.
    /// </summary>
    [ObservableProperty]
    private ServerCertificateMode? selectedCertMode;

    /// <summary>
    /// Tooltip of the warning icon beside the HTTPS certificate; empty when the certificate chosen
    /// in the dialog raised no warning.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCertificateWarning))]
    private string? _certificateWarning;

    /// <summary>
    /// Recomputed whenever CertificateWarning changes, because of NotifyPropertyChangedFor.
    /// </summary>
    public bool ShowCertificateWarning => !string.IsNullOrEmpty(CertificateWarning);

    public MsConfigInputViewModel(DialogService dialogService)
    {
        DialogService = dialogService;
    }

    [RelayCommand]
    public async Task SelectCertificateAsync()
    {
        // Guards against Prefill returning early without a certificate to bind, or finding no root
        // certificate.
        if (RootCert == null || HttpCert == null)
        {
            var errMsg = App.Translation("Common_InvalidState");
            await DialogService.ShowErrorMessageBoxAsync(errMsg);
            return;
        }

        var vm = new SelectMsCertificateViewModel(DialogService, RootCert, HttpCert)
        {
            Title = App.Translation("Ms_SelectCertTitle"),
            Subtitle = App.Translation("Ms_SelectCertSubtitle")
        };
        // HttpCert.Mode is read again after the dialog closes because the same HttpCert object was
        // handed to the dialog view model.
        await DialogService.ShowContentDialogAsync(vm.Title, vm);

        SelectedCertMode = HttpCert.Mode;
        // The boolean result is ignored; the out value is stored either way and drives
        // ShowCertificateWarning.
        CertificateWarningsUi.TryGetTooltipMessage(App.Translation, out var warning, vm.ValidationResult);
        CertificateWarning = warning;
    }

    public void Prefill(InstallerConfigs configs)
    {
        InstanceFqdn = configs.InstanceHostName;

        // Equal host names leave CluserFqdn unset, so the cluster field stays empty rather than
        // repeating the instance name.
        if (configs.InstanceHostName != configs.ClusterHostName)
            CluserFqdn = configs.ClusterHostName;

        // A non-numeric or empty override such as "abc" falls back to 4651.
        if (!int.TryParse(configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].ConfigInDbOverrides["ms_listenTo_cluster_port"], out int port))
            port = 4651; // default
        ClusterPort = port;

        RootCert = configs.ImportedRootCertificatePfx;

        // Only the first certificate to import is used. With none, HttpCert and SelectedCertMode
        // keep their earlier values.
        var cert = configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].CertificatesToImport.FirstOrDefault();
        if (cert == null)
        {
            Log.Warning("Missing HTTP cert bind info from Installer Configs. Prefilling is not possible");
            return;
        }

        HttpCert = cert;
        SelectedCertMode = HttpCert.Mode;
    }
}
