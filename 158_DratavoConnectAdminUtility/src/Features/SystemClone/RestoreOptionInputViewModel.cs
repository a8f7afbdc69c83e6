/*
 * Collects the options for restoring a cloned instance: install path, log skipping, admin password
 * reset, the SQL connection and per-service settings for the MS, FS and PA components. Prefill
 * must run first; it takes the selected instance from the installer configs, asks the clone
 * context which components that instance restores, and seeds the child view models.
 * ValidateChildViewModel checks a child view model only while its restore flag is set, so hidden
 * sections cannot block validation. SaveToInstallerConfigs writes the edited values back into the
 * same InstallerConfigs, handling MS before FS so the cluster host name is settled before FS looks
 * at it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Dratavo.Connect.AdminUtility.Extensions;
using Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;
using Dratavo.Connect.AdminUtility.Features.ProtocolAdapterConfigs;
using Dratavo.Connect.AdminUtility.Features.SystemConfigs;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services.Cloning;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class RestoreOptionInputViewModel : ViewModelBase
{
    /// <summary>
    /// Starts as true and is copied to CloneSkipLogs on save.
    /// </summary>
    [ObservablePropertyAttribute]
    private bool _skipLogs = true;

    [ObservableProperty]
    [CustomRequired]
    [NotifyDataErrorInfoAttribute]
    private string _installPath;

    [ObservableProperty]
    private bool _skipResetAdminPassword;

    /// <summary>
    /// Required only while SkipResetAdminPassword is false, so the password fields can stay blank
    /// when the reset is skipped.
    /// </summary>
    [ObservableProperty]
    [RequiredIf(nameof(SkipResetAdminPassword), false)]
    [NotifyDataErrorInfoAttribute]
    private string _newAdminPass;

    /// <summary>
    /// Must equal NewAdminPass and, like it, is required only when the reset is not skipped.
    /// </summary>
    [ObservableProperty]
    [RequiredIf(nameof(SkipResetAdminPassword), false)]
    [RetypePassword(nameof(NewAdminPass))]
    [NotifyDataErrorInfoAttribute]
    private string _newAdminPassRetype;

    /// <summary>
    /// Each of the SQL, MS and FS flags raises a change for NeedsSqlInput so bound controls
    /// refresh; the PA flag does not take part in it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NeedsSqlInput))]
    private bool _isRestoringSql;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NeedsSqlInput))]
    private bool _isRestoringMs;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NeedsSqlInput))]
    private bool _isRestoringFs;

    [ObservableProperty]
    private bool _isRestoringPa;

    /// <summary>
    /// Each child view model is checked through ValidateChildViewModel, which looks at the matching
    /// restore flag first.
    /// </summary>
    [ObservableProperty]
    [CustomValidation(typeof(RestoreOptionInputViewModel), nameof(ValidateChildViewModel))]
    private DatabaseConnectionViewModel _databaseConnectionViewModel;

    [ObservableProperty]
    [CustomValidation(typeof(RestoreOptionInputViewModel), nameof(ValidateChildViewModel))]
    private MsConfigInputViewModel _msConfigInputViewModel;

    [ObservableProperty]
    [CustomValidation(typeof(RestoreOptionInputViewModel), nameof(ValidateChildViewModel))]
    private FsConfigInputViewModel _fsConfigInputViewModel;

    [ObservableProperty]
    [CustomValidation(typeof(RestoreOptionInputViewModel), nameof(ValidateChildViewModel))]
    private PaConfigInputViewModel _paConfigInputViewModel;

    [ObservableProperty]
    private ObservableCollection<PaGridItemViewModel> _paInfos;

    /// <summary>
    /// Same condition that ValidateChildViewModel and SaveToInstallerConfigs use to decide whether
    /// the database connection counts.
    /// </summary>
    public bool NeedsSqlInput => IsRestoringSql || IsRestoringMs || IsRestoringFs;

    private CloneContext CloneContext { get; set; }

    private static readonly ILogger Log = new LazyLogger(typeof(RestoreOptionInputViewModel));

    public RestoreOptionInputViewModel(
        DatabaseConnectionViewModel databaseConnectionViewModel,
        MsConfigInputViewModel msConfigInputViewModel,
        FsConfigInputViewModel fsConfigInputViewModel,
        PaConfigInputViewModel paConfigInputViewModel)
    {
        DatabaseConnectionViewModel = databaseConnectionViewModel;
        MsConfigInputViewModel = msConfigInputViewModel;
        FsConfigInputViewModel = fsConfigInputViewModel;
        PaConfigInputViewModel = paConfigInputViewModel;

        // Hides the single name input on the PA child; SaveToInstallerConfigs takes per-adapter
        // names from the PaInfos rows instead.
        PaConfigInputViewModel.PaNameVisible = false;
    }

    public void Prefill(InstallerConfigs configs, CloneContext cloneContext)
    {
        var instanceToRestore = configs.SelectedInstanceToRestore;

        // With no instance selected, nothing is prefilled: the clone context is not stored and
        // every flag keeps its earlier value.
        if (string.IsNullOrEmpty(instanceToRestore))
        {
            Log.Warning("Instance to restore is not selected, cannot prefill");
            return;
        }
        
        CloneContext = cloneContext;

        // Skipping is the default; it is switched off only when SQL backups are restored, which
        // makes the new admin password required.
        SkipResetAdminPassword = true;
        IsRestoringSql = cloneContext.IsRestoringSqlBackups(instanceToRestore);
        IsRestoringMs = cloneContext.IsRestoringMs(instanceToRestore);
        IsRestoringFs = cloneContext.IsRestoringFs(instanceToRestore);
        IsRestoringPa = cloneContext.IsRestoringPa(instanceToRestore);

        var instanceComponents = cloneContext.GetComponentsByMachineName(instanceToRestore);

        // Only the first component's install directory is used; with no component or an empty
        // path, the default install path is used.
        var instanceComponent = instanceComponents.FirstOrDefault();

        InstallPath = instanceComponent is not null && !string.IsNullOrEmpty(instanceComponent.InstallDirPath)
            ? instanceComponent.InstallDirPath
            : LocalSettings.Paths.GetDefaultConnectInstallPath();

        if (IsRestoringSql)
        {
            // Server comes from the backup manifest, while login settings come from the current
            // configs; the SQL password is not prefilled.
            DatabaseConnectionViewModel.Server = cloneContext.Manifest.SqlInfo.SqlHost;
            DatabaseConnectionViewModel.IsIntegratedSecurity = configs.SQLIntegratedSecurity;
            DatabaseConnectionViewModel.SqlUsername = configs.SQLUsername ?? string.Empty;
            SkipResetAdminPassword = false;
        }

        if (IsRestoringMs)
        {
            MsConfigInputViewModel.Prefill(configs);
        }

        if (IsRestoringFs)
        {
            FsConfigInputViewModel.Prefill(configs);
        }

        if (IsRestoringPa)
        {
            var paComponentInfo = instanceComponents.OfType<PaComponentInfo>().ToList();
            if (paComponentInfo.Count == 0)
            {
                // With no PA component on the instance, PA restore is turned off, so
                // SaveToInstallerConfigs skips PA even though PaInfos is still set to an empty
                // list.
                IsRestoringPa = false;
            }

            PaInfos = new ObservableCollection<PaGridItemViewModel>(paComponentInfo.Select(x => new PaGridItemViewModel(x.ServiceName, x.DisplayName)));

            var msComponents = cloneContext.Manifest.ConnectComponents.OfType<MsComponentInfo>().ToList();
            // Prefers the MS component on the machine being restored, compared case-insensitively,
            // and falls back to the first MS component in the manifest; msInfo is null when there
            // is none.
            var msInfo = msComponents.FirstOrDefault(x => string.Equals(instanceToRestore, x.MachineName, StringComparison.OrdinalIgnoreCase))
                         ?? msComponents.FirstOrDefault();

            //ms
            PaConfigInputViewModel.MsHost = msInfo?.Fqdn ?? string.Empty;
            // When no MS component or port is known, the fixed port 4649 is used.
            PaConfigInputViewModel.MsPort = msInfo?.PaCommPort ?? 4649;

            //ls
            PaConfigInputViewModel.LsHost = configs.ClusterHostName;
            // When the clone context has no shared HTTPS port, 1234 is used.
            PaConfigInputViewModel.LsPort = cloneContext.CommonLsHttpsPort ?? 1234;

            //whr
            if (paComponentInfo.FirstOrDefault(x => x.ServiceName == "SOTICONNECTPAREST") != null)
            {
                // The webhook receiver input is shown only when a SOTICONNECTPAREST adapter is
                // among the restored components, with its host seeded from the MS FQDN.
                PaConfigInputViewModel.ShowWhrInput = true;
                PaConfigInputViewModel.WhrHost = msInfo?.Fqdn ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// The validated value is ignored; the owner is read from the validation context so its restore
    /// flags decide whether to check the child. Returns the child's first error, or Success when
    /// the child passes or its member is not gated in.
    /// </summary>
    public static ValidationResult? ValidateChildViewModel(object? e, ValidationContext validationContext)
    {
        var instance = (RestoreOptionInputViewModel)validationContext.ObjectInstance;

        ValidationResult? firstError = null;

        switch (validationContext.MemberName)
        {
            // The database connection is checked whenever SQL, MS or FS is restored, matching
            // NeedsSqlInput.
            case nameof(instance.DatabaseConnectionViewModel) when instance.IsRestoringSql || instance.IsRestoringMs || instance.IsRestoringFs:
                firstError = ValidateAndGetFirstError(instance.DatabaseConnectionViewModel);
                break;
            case nameof(instance.MsConfigInputViewModel) when instance.IsRestoringMs:
                firstError = ValidateAndGetFirstError(instance.MsConfigInputViewModel);
                break;
            case nameof(instance.FsConfigInputViewModel) when instance.IsRestoringFs:
                firstError = ValidateAndGetFirstError(instance.FsConfigInputViewModel);
                break;
            case nameof(instance.PaConfigInputViewModel) when instance.IsRestoringPa:
                firstError = ValidateAndGetFirstError(instance.PaConfigInputViewModel);
                break;
        }

        // Members whose flag is off fall through the switch with no error and pass.
        return firstError ?? ValidationResult.Success;
    }

    public void SaveToInstallerConfigs(InstallerConfigs configs)
    {
        configs.CloneSkipLogs = SkipLogs;
        configs.InstallDir = InstallPath;

        if (IsRestoringSql || IsRestoringMs || IsRestoringFs)
        {
            configs.SQLServerHost = DatabaseConnectionViewModel.Server;
            configs.SQLIntegratedSecurity = DatabaseConnectionViewModel.IsIntegratedSecurity;
            configs.SQLUsername = DatabaseConnectionViewModel.SqlUsername ?? string.Empty;
            configs.SQLPassword = DatabaseConnectionViewModel.SqlPassword ?? string.Empty;

            // The new admin password is written only when the reset is not skipped; otherwise
            // InitialUserPassword keeps its existing value.
            configs.RestoreSkipResetAdminUser = SkipResetAdminPassword;
            if (!configs.RestoreSkipResetAdminUser)
            {
                configs.InitialUserPassword = NewAdminPass;
            }
        }

        if (IsRestoringMs)
        {
            configs.InstanceHostName = MsConfigInputViewModel.InstanceFqdn;
            configs.ClusterHostName = MsConfigInputViewModel.CluserFqdn;
            // A blank cluster FQDN falls back to the instance FQDN, e.g. an empty cluster field
            // with instance host ms1 gives ClusterHostName ms1.
            if (string.IsNullOrEmpty(configs.ClusterHostName))
            {
                configs.ClusterHostName = configs.InstanceHostName;
            }

            var serviceConfig = configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];
            // Stored as a string because these overrides hold text values.
            serviceConfig.ConfigInDbOverrides["ms_listenTo_cluster_port"] = MsConfigInputViewModel.ClusterPort.ToString();

            // Only the first certificate entry receives the MS HTTP cert; if the entry or the cert
            // is missing, only a warning is logged and saving goes on.
            var confirmInput = serviceConfig.CertificatesToImport.FirstOrDefault();
            if (confirmInput != null && MsConfigInputViewModel.HttpCert != null)
            {
                confirmInput.Set(MsConfigInputViewModel.HttpCert);
            }
            else
            {
                Log.Warning("Missing MS Http cert");
            }
        }

        if (IsRestoringFs)
        {
            // Replaces any InstanceHostName set by the MS block, while ClusterHostName takes the
            // FS HTTP address only if it is still empty, so after an MS restore it normally keeps
            // the MS value.
            configs.InstanceHostName = FsConfigInputViewModel.InstanceFqdn;
            if (string.IsNullOrEmpty(configs.ClusterHostName))
            {
                configs.ClusterHostName = FsConfigInputViewModel.HttpAddress;
            }

            var serviceConfig = configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];

            //need to update db because they are not loaded yet, and FS would use these values
            serviceConfig.ConfigInDbOverrides["HostName"] = FsConfigInputViewModel.HttpAddress;
            serviceConfig.ConfigInDbOverrides["PortHttp"] = FsConfigInputViewModel.HttpPort.ToString();
            serviceConfig.ConfigInDbOverrides["PortHttps"] = FsConfigInputViewModel.HttpsPort.ToString();
            // The FS file store location is saved as the root folder name.
            serviceConfig.ConfigInDbOverrides["RootFolderName"] = FsConfigInputViewModel.FileStoreLocation;
            serviceConfig.LogServiceIp = FsConfigInputViewModel.LsHost;
            serviceConfig.LogServicePort = FsConfigInputViewModel.LsPort.ToString();

            // The custom-root entry receives the root cert and the first non-root entry receives
            // the HTTP cert; each missing pair only logs a warning.
            var confirmInput = serviceConfig.CertificatesToImport.FirstOrDefault(x => x.IsCustomRoot);
            if (confirmInput != null && FsConfigInputViewModel.RootCert != null)
            {
                confirmInput.Set(FsConfigInputViewModel.RootCert);
            }
            else
            {
                Log.Warning("Missing FS Root Http cert");
            }

            var instanceInput = serviceConfig.CertificatesToImport.FirstOrDefault(x => !x.IsCustomRoot);
            if (instanceInput != null && FsConfigInputViewModel.HttpCert != null)
            {
                instanceInput.Set(FsConfigInputViewModel.HttpCert);
            }
            else
            {
                Log.Warning("Missing FS Http cert");
            }
        }

        if (IsRestoringPa)
        {
            foreach (var pa in PaInfos)
            {
                // Enum.Parse throws ArgumentException if a grid row's service name is not a
                // ServiceNamesEnum member; services absent from ServiceConfigs are skipped without
                // notice.
                if (configs.ServiceConfigs.TryGetValue(Enum.Parse<ServiceNamesEnum>(pa.ServiceName), out var serviceConfig))
                {
                    serviceConfig.LogServiceIp = PaConfigInputViewModel.LsHost;
                    serviceConfig.LogServicePort = PaConfigInputViewModel.LsPort.ToString();

                    serviceConfig.ConfigOverrides["pa_connectTo_ms_ip"] = PaConfigInputViewModel.MsHost;
                    serviceConfig.ConfigOverrides["pa_connectTo_ms_port"] = PaConfigInputViewModel.MsPort.ToString();

                    // A blank adapter name leaves any existing name override untouched.
                    if (!string.IsNullOrWhiteSpace(pa.AdapterName))
                    {
                        serviceConfig.ConfigOverrides["overridePaName"] = pa.AdapterName;
                    }

                    // whr_url is set only for the REST adapter, and only when the host forms a
                    // valid webhook receiver URI; otherwise it keeps its earlier value.
                    if (serviceConfig.ServiceName == "SOTICONNECTPAREST" && InstallerHelper.TryCreateWebhookReceiverUri(PaConfigInputViewModel.WhrHost, out var whrUri))
                    {
                        serviceConfig.ConfigOverrides["whr_url"] = whrUri.AbsoluteUri;
                    }
                }
            }
        }
    }


    [RelayCommand]
    public async Task BrowseInstallPathAsync()
    {
        // The picker starts at the current install path; a cancelled or empty result leaves
        // InstallPath unchanged.
        var result = await App.MainWindow.StorageProvider.OpenFolderPickerAsync(App.Translation("Backup_ChooseFolder_Title"), InstallPath);

        if (!string.IsNullOrEmpty(result))
        {
            InstallPath = result;
        }
    }

    /// <summary>
    /// Runs before the flag changes and clears errors on both password fields, so required-field
    /// errors raised under the old setting do not linger once the reset is skipped.
    /// </summary>
    partial void OnSkipResetAdminPasswordChanging(bool value)
    {
        ClearErrors(nameof(NewAdminPass));
        ClearErrors(nameof(NewAdminPassRetype));
    }
}
