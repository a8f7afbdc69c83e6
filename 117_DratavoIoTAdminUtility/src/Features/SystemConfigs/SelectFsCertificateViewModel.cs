/*
 * A dialog view model for choosing where the server's root and HTTPS certificates come from. There
 * are four options: generate, import a root file, import both a root and an HTTPS file, or use
 * certificates already in the store, looked up by hash. The constructor reads HttpCertInfo.Mode to
 * preselect one option and prefill its fields. The primary action runs ValidateAndSaveAsync, which
 * first checks required fields for the selected option, then checks the certificates through
 * CertificateHelper. It then writes the mode, paths, passwords or hashes back into the
 * RootCertInfo and HttpCertInfo objects that were passed to the constructor.
 */
using System.Security.Cryptography.X509Certificates;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.AdminUtility.Extensions;
using Dratavo.IoT.AdminUtility.Validators;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Exceptions;

namespace Dratavo.IoT.AdminUtility.Features.SystemConfigs;

public partial class SelectFsCertificateViewModel : ViewModelBase, IDialogContentViewModel
{
    public string Title { get; set; }

    [ObservableProperty] private string? _primaryActionText;

    [ObservableProperty] private bool? _primaryActionEnabled = true;

    /// <summary>
    /// The dialog's primary action is ValidateAndSaveAsync; its bool result tells whether
    /// validation passed and the two info objects were updated.
    /// </summary>
    public Func<Task<bool>>? PrimaryActionAsync => ValidateAndSaveAsync;

    [ObservableProperty] private string? _closeActionText;

    public Func<Task>? CloseActionAsync => null;

    public bool IsCancellable { get; set; }

    public string Subtitle { get; set; }

    [ObservableProperty] private bool _isLoading;

    /// <summary>
    /// These four flags are the option selection. ValidateAndSaveAsync tests them in the order
    /// generate, import root, import root and HTTPS, hash, so the first true flag wins. If all are
    /// false, it returns true and changes nothing.
    /// </summary>
    [ObservableProperty] private bool _isSelectGenerate;
    [ObservableProperty] private bool _isSelectImportRoot;
    [ObservableProperty] private bool _isSelectImportRootAndHttps;
    [ObservableProperty] private bool _isSelectHash;

    /// <summary>
    /// Required only while IsSelectHash is true, so the empty hash fields don't block the other
    /// options.
    /// </summary>
    [ObservableProperty]
    [RequiredIf(nameof(IsSelectHash), true)]
    [NotifyDataErrorInfo]
    private string _hash;

    [ObservableProperty]
    [RequiredIf(nameof(IsSelectHash), true)]
    [NotifyDataErrorInfo]
    private string _rootHash;

    /// <summary>
    /// The root path and password are required for both import options. The HTTPS path and password
    /// below are required only for the root-and-HTTPS option.
    /// </summary>
    [ObservableProperty]
    [RequiredIf(nameof(IsSelectImportRoot), true)]
    [RequiredIf(nameof(IsSelectImportRootAndHttps), true)]
    [NotifyDataErrorInfo]
    private string _rootPath;

    [ObservableProperty]
    [RequiredIf(nameof(IsSelectImportRoot), true)]
    [RequiredIf(nameof(IsSelectImportRootAndHttps), true)]
    [NotifyDataErrorInfo]
    private string _rootPass;

    [ObservableProperty]
    [RequiredIf(nameof(IsSelectImportRootAndHttps), true)]
    [NotifyDataErrorInfo]
    private string _certPath;

    [ObservableProperty]
    [RequiredIf(nameof(IsSelectImportRootAndHttps), true)]
    [NotifyDataErrorInfo]
    private string _certPass;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// Set by the constructor only when the incoming mode is UseExistingInDbAndUpdateCert, and
    /// cleared when a new file is browsed. The root-and-HTTPS save uses it to choose
    /// UseExistingInDbAndUpdateCert or ImportFromFile for both certificates.
    /// </summary>
    public bool UseExistingInDb { get; set; }
    public X509Certificate2 ConnectRoot { get; }
    public CertificateImportAndBindInfo RootCertInfo { get; }
    public CertificateImportAndBindInfo HttpCertInfo { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectFsCertificateViewModel"/> class.
    /// </summary>
    /// <param name="connectRoot">Root certificate of the connection.</param>
    /// <param name="rootCertInfo">Root certificate import and binding information.</param>
    /// <param name="httpCertInfo">HTTPS certificate import and binding information.</param>
    public SelectFsCertificateViewModel(X509Certificate2 connectRoot, CertificateImportAndBindInfo rootCertInfo, CertificateImportAndBindInfo httpCertInfo)
    {
        ConnectRoot = connectRoot;
        RootCertInfo = rootCertInfo;
        HttpCertInfo = httpCertInfo;
        //Init select option
        switch (httpCertInfo.Mode)
        {
            case ServerCertificateMode.UseExistingInDbAndCreateCert:
                IsSelectGenerate = true;
                break;
            case ServerCertificateMode.CreateRootAndSelfSignedServer:
                IsSelectImportRoot = true;
                RootPath = RootCertInfo.FilePath;
                RootPass = RootCertInfo.Password;
                break;
            case ServerCertificateMode.ImportFromFile:
            case ServerCertificateMode.UseExistingInDbAndUpdateCert:
                IsSelectImportRootAndHttps = true;
                RootPath = RootCertInfo.FilePath;
                RootPass = RootCertInfo.Password;
                CertPath = HttpCertInfo.FilePath;
                CertPass = HttpCertInfo.Password;
                UseExistingInDb = httpCertInfo.Mode == ServerCertificateMode.UseExistingInDbAndUpdateCert;
                break;
            case ServerCertificateMode.UseExistingInDB:
                IsSelectHash = true;
                RootHash = RootCertInfo.CertHash;
                Hash = HttpCertInfo.CertHash;
                break;
        }
    }

    /// <summary>
    /// Asynchronously validates the selected certificate details and, if valid, saves the updated certificate connection and binding information.
    /// </summary>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result is <c>true</c> if validation succeeds and the certificate information is saved; otherwise, <c>false</c>.
    /// </returns>
    public async Task<bool> ValidateAndSaveAsync()
    {
        // Runs the attribute validation before any certificate work. For example, an empty
        // RootPath with an import option selected stops here with false, and no info object is
        // touched.
        ValidateAllProperties(true);
        if (HasErrors)
        {
            return false;
        }
        if (IsSelectGenerate)
        {
            // Generate performs no file or store checks; it only sets the two modes.
            RootCertInfo.Mode = ServerCertificateMode.UseExistingFileInDisk;
            HttpCertInfo.Mode = ServerCertificateMode.UseExistingInDbAndCreateCert;
        }
        else if (IsSelectImportRoot)
        {
            // The root file must contain a private key and must not expire sooner than the
            // configured minimum. Binding is skipped during this check.
            var settings = new CertificateValidationRequest
            {
                Mode = ServerCertificateMode.ImportFromFile,
                FilePath = RootPath,
                Password = RootPass,
                IsCustomRoot = true,
                SkipBinding = true,
                MustHavePrivateKey = true,
                MinAllowedRestOfExpirationTime = CertificatesConstants.RootCertMinAllowedRestOfExpirationTime
            };
            var result = CertificateHelper.ValidateCertificateFile(settings);
            if (!result.IsSuccess)
            {
                SetCertValidationErrorMessage(result, App.Translation("Fs_certificates_Root"));
                return false;
            }
            var httpsCert = new CertificateImportAndBindInfo
            {
                Mode = ServerCertificateMode.CreateRootAndSelfSignedServer,
                FilePath = RootPath,
                Password = RootPass,
                IsCustomRoot = false,
                SkipBinding = true
            };
            // The HTTPS info is pointed at the same root file and password, with mode
            // CreateRootAndSelfSignedServer. In every branch, the info objects are changed only
            // after all checks have passed, so a failed check leaves them unchanged.
            HttpCertInfo.Mode = ServerCertificateMode.CreateRootAndSelfSignedServer;
            HttpCertInfo.FilePath = httpsCert.FilePath;
            HttpCertInfo.Password = httpsCert.Password;
            RootCertInfo.Mode = ServerCertificateMode.ImportFromFile;
            RootCertInfo.FilePath = settings.FilePath;
            RootCertInfo.Password = settings.Password;
        }
        else if (IsSelectImportRootAndHttps)
        {
            // One mode is applied to both certificates, so the root and the HTTPS certificate are
            // always saved with matching modes.
            var mode = UseExistingInDb ? ServerCertificateMode.UseExistingInDbAndUpdateCert : ServerCertificateMode.ImportFromFile;
            // Unlike the root-only option, this root needs no private key. Its validated
            // certificate becomes RootToValidateAgainst for the HTTPS check, so the root must be
            // checked first.
            var rootSettings = new CertificateValidationRequest
            {
                Mode = mode,
                FilePath = RootPath,
                Password = RootPass,
                IsCustomRoot = true,
                SkipBinding = true,
                MustHavePrivateKey = false
            };
            var rootCert = CertificateHelper.ValidateCertificateFile(rootSettings);
            if (!rootCert.IsSuccess)
            {
                SetCertValidationErrorMessage(rootCert, App.Translation("Fs_certificates_Root"));
                return false;
            }
            // The HTTPS certificate must contain a private key and is checked against the root
            // certificate obtained above.
            var httpsCertSetting = new CertificateValidationRequest
            {
                Mode = mode,
                FilePath = CertPath,
                Password = CertPass,
                IsCustomRoot = false,
                SkipBinding = true,
                MustHavePrivateKey = true,
                RootToValidateAgainst = rootCert.X509Certificate2
            };
            var result = CertificateHelper.ValidateCertificateFile(httpsCertSetting);
            if (!result.IsSuccess)
            {
                SetCertValidationErrorMessage(result, App.Translation("Fs_certificates_CustomHttps"));
                return false;
            }
            HttpCertInfo.Mode = mode;
            HttpCertInfo.FilePath = httpsCertSetting.FilePath;
            HttpCertInfo.Password = httpsCertSetting.Password;
            RootCertInfo.Mode = mode;
            RootCertInfo.FilePath = rootSettings.FilePath;
            RootCertInfo.Password = rootSettings.Password;
        }
        else if (IsSelectHash)
        {
            // Both hashes are looked up in the personal (My) store. The server certificate is
            // checked first, so if both are missing, only the server error is shown. Each non-null
            // result becomes the saved CertHash.
            var http = CertificateHelper.CheckStoreForValidCertByHash(Hash, StoreName.My, out _);
            if (http is null)
            {
                ErrorMessage = App.Translation("Certificate_ServerNotFoundThumbprint_Error");
                return false;
            }
            var root = CertificateHelper.CheckStoreForValidCertByHash(RootHash, StoreName.My, out _);
            if (root is null)
            {
                ErrorMessage = App.Translation("Certificate_RootNotFoundThumbprint_Error");
                return false;
            }
            HttpCertInfo.Mode = ServerCertificateMode.UseExistingInDB;
            HttpCertInfo.CertHash = http;
            RootCertInfo.Mode = ServerCertificateMode.UseExistingInDB;
            RootCertInfo.CertHash = root;
        }
        return true;
    }

    /// <summary>
    /// Looks up a translation key for the validation error in FsCertValidationErrorMap. Errors not
    /// in the map fall back to Certificate_InvalidCertificate. certName is passed to the
    /// translation so the message names the certificate that failed, root or custom HTTPS.
    /// </summary>
    private void SetCertValidationErrorMessage(CertificateValidationResult rootCertificateResult, string certName)
    {
        var errorKey = InstallerUiConstants.FsCertValidationErrorMap.TryGetValue(rootCertificateResult.Error, out var knownErrorKey) 
            ? knownErrorKey : "Certificate_InvalidCertificate";
        ErrorMessage = App.Translation(errorKey, certName);
    }

    [RelayCommand]
    public async Task BrowseCertificateAsync(bool isRoot)
    {
        // The null-forgiving operator assumes the main window exists when the user clicks browse.
        // isRoot chooses both the file filter and which path field receives the chosen file.
        var storageProvider = App.MainWindow!.StorageProvider;
        string title = App.Translation("Certificate_Import_Server_Title");
        IReadOnlyList<FilePickerFileType> fileTypes = isRoot ?
            [AdminUtilityConstants.CertPrivateKeyPasswordProtectedFilter] :
            [AdminUtilityConstants.CertNoPrivateKeyExtensionFilter, FilePickerFileTypes.All];
        var file = await storageProvider.OpenFilePickerAsync(title, fileTypes);

        // A null or empty result, as from a cancelled picker, changes nothing. Choosing a file
        // clears the matching password and UseExistingInDb, so the next root-and-HTTPS save uses
        // ImportFromFile.
        if (!string.IsNullOrEmpty(file))
        {
            if (isRoot)
            {
                RootPath = file;
                RootPass = string.Empty;
            }
            else
            {
                CertPath = file;
                CertPass = string.Empty;
            }
            UseExistingInDb = false;
        }
    }

    /// <summary>
    /// Each option flag's change handler clears ErrorMessage, so an error from a previously
    /// selected option is not shown under the new one.
    /// </summary>
    partial void OnIsSelectGenerateChanged(bool value)
    {
        ErrorMessage = null;
    }
    partial void OnIsSelectImportRootChanged(bool value)
    {
        ErrorMessage = null;
    }
    partial void OnIsSelectImportRootAndHttpsChanged(bool value)
    {
        ErrorMessage = null;
    }
    partial void OnIsSelectHashChanged(bool value)
    {
        ErrorMessage = null;
    }
}
