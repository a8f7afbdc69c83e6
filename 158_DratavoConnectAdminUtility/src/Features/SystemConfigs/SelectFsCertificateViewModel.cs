/*
 * A dialog view model that lets the user choose one of four ways to supply the root and HTTPS
 * certificates: generate them, import only a root file, import a root plus an HTTPS file, or
 * reference installed certificates by hash. The constructor reads the HTTPS info's current mode to
 * preselect an option and prefill its fields. The primary action, ValidateAndSaveAsync, runs the
 * field rules for the selected option and checks the certificate files or store entries. It then
 * writes the result back into the two info objects the caller passed in, and ends with a warning
 * confirmation when validation reported warnings.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.Extensions;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Certificate.Validation;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.UserInteraction;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs
{
    public partial class SelectFsCertificateViewModel : ViewModelBase, IDialogContentViewModel
    {
        [ObservableProperty] private string? _primaryActionText;
        [ObservableProperty] private string? _closeActionText;
        [ObservableProperty] private bool _isLoading;

        /// <summary>
        /// These four flags act as radio options. ValidateAndSaveAsync tests them in the order
        /// generate, import root, import root and HTTPS, hash, so the first true flag decides. If
        /// none is true, nothing is written.
        /// </summary>
        [ObservableProperty] private bool _isSelectGenerate;
        [ObservableProperty] private bool _isSelectImportRoot;
        [ObservableProperty] private bool _isSelectImportRootAndHttps;
        [ObservableProperty] private bool _isSelectHash;
        /// <summary>
        /// RequiredIf ties each rule to an option flag, so both hashes are required only while
        /// IsSelectHash is true. NotifyDataErrorInfo makes the setter validate on each change.
        /// </summary>
        [ObservableProperty, RequiredIf(nameof(IsSelectHash), true)]
        [NotifyDataErrorInfo]
        private string _hash = null!;
        [ObservableProperty, RequiredIf(nameof(IsSelectHash), true)]
        [NotifyDataErrorInfo]
        private string _rootHash = null!;

        /// <summary>
        /// Root path and password are required by both import options. The HTTPS path and password
        /// below are required only by the root-and-HTTPS option.
        /// </summary>
        [ObservableProperty, RequiredIf(nameof(IsSelectImportRoot), true), RequiredIf(nameof(IsSelectImportRootAndHttps), true)]
        [NotifyDataErrorInfo]
        private string _rootPath = null!;
        [ObservableProperty, RequiredIf(nameof(IsSelectImportRoot), true), RequiredIf(nameof(IsSelectImportRootAndHttps), true)]
        [NotifyDataErrorInfo]
        private string _rootPass = null!;
        [ObservableProperty, RequiredIf(nameof(IsSelectImportRootAndHttps), true)]
        [NotifyDataErrorInfo]
        private string _certPath = null!;
        [ObservableProperty, RequiredIf(nameof(IsSelectImportRootAndHttps), true)]
        [NotifyDataErrorInfo]
        private string _certPass = null!;

        [ObservableProperty]
        private string? _errorMessage;

        /// <summary>
        /// Set from validation results in ValidateAndSaveAsync and never reset in this class, so a
        /// warning from an earlier attempt stays until it is overwritten.
        /// </summary>
        [ObservableProperty]
        private CertificateValidationWarning? _rootCertificateWarning;

        [ObservableProperty]
        private CertificateValidationWarning? _httpCertificateWarning;
        private bool _isCancellable;

        private DialogService DialogService { get; }

        public string Title { get; set; } = null!;
        public Func<Task<bool>> PrimaryActionAsync => ValidateAndSaveAsync;
        public Func<Task> CloseActionAsync => null!;
        public bool IsCancellable { get => _isCancellable; set => _isCancellable = value; }
        public string? Subtitle { get; set; }

        /// <summary>
        /// Chooses between LoadFromFile and LoadFromFileUseExistingInDb when root and HTTPS files
        /// are imported. The constructor presets it, and browsing for a new file clears it.
        /// </summary>
        public bool UseExistingInDb { get; set; }

        public X509Certificate2 ConnectRoot { get; }
        /// <summary>
        /// The caller's objects are mutated in place by ValidateAndSaveAsync, so the caller reads
        /// the chosen modes, paths, passwords or hashes from them afterwards.
        /// </summary>
        public CertificateImportAndBindInfo RootCertInfo { get; }
        public CertificateImportAndBindInfo HttpCertInfo { get; }

        [ObservableProperty]
        private bool? _primaryActionEnabled = true;

        public SelectFsCertificateViewModel(DialogService dialogService, X509Certificate2 connectRoot, CertificateImportAndBindInfo rootCertInfo, CertificateImportAndBindInfo httpCertInfo)
        {
            DialogService = dialogService;
            ConnectRoot = connectRoot;
            RootCertInfo = rootCertInfo;
            HttpCertInfo = httpCertInfo;

            // Maps the stored HTTPS mode to an option, e.g. UsePreInstalled selects the hash
            // option and prefills both hashes. A mode not listed leaves every option unselected.
            // Setting a flag also runs its OnChanged handler, which clears ErrorMessage.
            switch (httpCertInfo.Mode)
            {
                case ServerCertificateMode.UseRootCert:
                    IsSelectGenerate = true;
                    break;
                case ServerCertificateMode.UseCustomRootCert:
                    IsSelectImportRoot = true;
                    // The null-forgiving operator only silences the compiler, so a null path can
                    // land here; the RequiredIf rules then report it on the next save.
                    RootPath = RootCertInfo.FilePath!;
                    RootPass = RootCertInfo.Password!;
                    break;
                case ServerCertificateMode.LoadFromFile:
                case ServerCertificateMode.LoadFromFileUseExistingInDb:
                    IsSelectImportRootAndHttps = true;
                    RootPath = RootCertInfo.FilePath!;
                    RootPass = RootCertInfo.Password!;
                    CertPath = HttpCertInfo.FilePath!;
                    CertPass = HttpCertInfo.Password!;
                    UseExistingInDb = httpCertInfo.Mode == ServerCertificateMode.LoadFromFileUseExistingInDb;
                    break;
                case ServerCertificateMode.UsePreInstalled:
                    IsSelectHash = true;
                    RootHash = RootCertInfo.CertHash!;
                    Hash = HttpCertInfo.CertHash!;
                    break;
            }
        }

        public async Task<bool> ValidateAndSaveAsync()
        {
            // Clearing first keeps an error from an earlier attempt from surviving a retry. When a
            // RequiredIf rule fails, the method returns false before either info object is
            // touched.
            ErrorMessage = null;
            ValidateAllProperties();
            if (HasErrors)
                return false;

            CertificateValidationResult? httpCertificateResult = null;
            CertificateValidationResult? rootCertificateResult = null;

            // Generating needs no file check, so both validation results stay null and only the
            // two modes change.
            if (IsSelectGenerate)
            {
                RootCertInfo.Mode = ServerCertificateMode.Root;
                HttpCertInfo.Mode = ServerCertificateMode.UseRootCert;
            }
            else if (IsSelectImportRoot)
            {
                // An imported root on its own must carry a private key and have at least
                // CertificatesConstants.RootCertMinAllowedRestOfExpirationTime left before it
                // expires.
                var root = new CertificateValidationRequest
                {
                    Mode = ServerCertificateMode.LoadFromFile,
                    FilePath = RootPath,
                    Password = RootPass,
                    IsCustomRoot = true,
                    SkipBinding = true,
                    MustHavePrivateKey = true,
                    MinAllowedRestOfExpirationTime = CertificatesConstants.RootCertMinAllowedRestOfExpirationTime,
                };
                rootCertificateResult = CertificateHelper.ValidateCertificateFile(root);
                if (!rootCertificateResult.IsSuccess)
                {
                    SetCertValidationErrorMessage(rootCertificateResult, App.Translation("Fs_certificates_Root"));
                    return false;
                }
                RootCertificateWarning = rootCertificateResult.Warning;

                // Only its path and password are copied, so HttpCertInfo ends up in
                // UseCustomRootCert mode pointing at the same root file, while RootCertInfo gets
                // LoadFromFile.
                var certInfo = new CertificateImportAndBindInfo
                {
                    Mode = ServerCertificateMode.UseCustomRootCert,
                    FilePath = RootPath,
                    Password = RootPass,
                    IsCustomRoot = false,
                    SkipBinding = true,
                };

                HttpCertInfo.Mode = ServerCertificateMode.UseCustomRootCert;
                HttpCertInfo.FilePath = certInfo.FilePath;
                HttpCertInfo.Password = certInfo.Password;

                RootCertInfo.Mode = ServerCertificateMode.LoadFromFile;
                RootCertInfo.FilePath = root.FilePath;
                RootCertInfo.Password = root.Password;
            }
            else if (IsSelectImportRootAndHttps)
            {
                // The same mode is applied to both certificates and to both info objects.
                var mode = UseExistingInDb
                    ? ServerCertificateMode.LoadFromFileUseExistingInDb
                    : ServerCertificateMode.LoadFromFile;

                // Here the root need not have a private key, but the HTTPS certificate must. The
                // root is validated first because its X509Certificate2 becomes
                // RootToValidateAgainst for the HTTPS check, so a failing root stops the method
                // before the HTTPS file is read.
                var root = new CertificateValidationRequest
                {
                    Mode = mode,
                    FilePath = RootPath,
                    Password = RootPass,
                    IsCustomRoot = true,
                    SkipBinding = true,
                    MustHavePrivateKey = false,
                };
                rootCertificateResult = CertificateHelper.ValidateCertificateFile(root);
                if (!rootCertificateResult.IsSuccess)
                {
                    SetCertValidationErrorMessage(rootCertificateResult, App.Translation("Fs_certificates_Root"));
                    return false;
                }
                RootCertificateWarning = rootCertificateResult.Warning;

                var http = new CertificateValidationRequest
                {
                    Mode = mode,
                    FilePath = CertPath,
                    Password = CertPass,
                    IsCustomRoot = false,
                    SkipBinding = true,
                    MustHavePrivateKey = true,
                    RootToValidateAgainst = rootCertificateResult.X509Certificate2,
                };
                httpCertificateResult = CertificateHelper.ValidateCertificateFile(http);
                if (!httpCertificateResult.IsSuccess)
                {
                    SetCertValidationErrorMessage(httpCertificateResult, App.Translation("Fs_certificates_CustomHttps"));
                    return false;
                }
                HttpCertificateWarning = httpCertificateResult.Warning;

                HttpCertInfo.Mode = mode;
                HttpCertInfo.FilePath = http.FilePath;
                HttpCertInfo.Password = http.Password;

                RootCertInfo.Mode = mode;
                RootCertInfo.FilePath = root.FilePath;
                RootCertInfo.Password = root.Password;
            }
            else if (IsSelectHash)
            {
                // Certificates are looked up by hash rather than loaded from files, with password
                // checks skipped: the root in the Root store, the HTTPS certificate in the My
                // store. This branch does not set the warning properties, but its results still
                // feed the confirmation below.
                var root = new CertificateValidationRequest
                {
                    Mode = ServerCertificateMode.UsePreInstalled,
                    CertHash = RootHash,
                    IsCustomRoot = true,
                    SkipBinding = true,
                    MustHavePrivateKey = false,
                    SkipPasswordValidation = true,
                };
                rootCertificateResult = CertificateHelper.ValidateCertificateFromStore(root, StoreName.Root);
                if (!rootCertificateResult.IsSuccess)
                {
                    SetCertValidationErrorMessage(rootCertificateResult, App.Translation("Fs_certificates_Root"));
                    return false;
                }

                var http = new CertificateValidationRequest
                {
                    Mode = ServerCertificateMode.UsePreInstalled,
                    CertHash = Hash,
                    IsCustomRoot = false,
                    SkipBinding = true,
                    MustHavePrivateKey = true,
                    SkipPasswordValidation = true,
                    RootToValidateAgainst = rootCertificateResult.X509Certificate2,
                };
                httpCertificateResult = CertificateHelper.ValidateCertificateFromStore(http, StoreName.My);
                if (!httpCertificateResult.IsSuccess)
                {
                    SetCertValidationErrorMessage(httpCertificateResult, App.Translation("Fs_certificates_CustomHttps"));
                    return false;
                }

                HttpCertInfo.Mode = http.Mode;
                HttpCertInfo.CertHash = http.CertHash;

                RootCertInfo.Mode = root.Mode;
                RootCertInfo.CertHash = root.CertHash;
            }

            // Passes whichever results exist; a branch that validated nothing passes nulls. The
            // info objects are already updated at this point, and when a warning message is
            // produced, the user's confirm answer becomes the return value.
            if (CertificateWarningsUi.TryGetWarningMessage(App.Translation, out var title, out var message, httpCertificateResult, rootCertificateResult))
            {
                return await DialogService.AskConfirmWarningMessageBoxAsync(message, title);
            }

            return true;
        }

        /// <summary>
        /// Maps the result's error through FsCertValidationErrorMap to a translation key, with
        /// "Certificate_InvalidCertificate" as the fallback for unmapped errors. certName is passed
        /// as the translation argument. The parameter also receives HTTPS results despite its name.
        /// </summary>
        private void SetCertValidationErrorMessage(CertificateValidationResult rootCertificateResult, string certName)
        {
            var errorKey = InstallerUiConstants.FsCertValidationErrorMap.TryGetValue(rootCertificateResult.Error, out var defKey)
                ? defKey
                : "Certificate_InvalidCertificate";

            ErrorMessage = App.Translation(errorKey, certName);
        }


        /// <summary>
        /// Each option change clears the error, so a message about the previous option's
        /// certificate does not linger.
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

        /// <summary>
        /// RelayCommand generates a command that takes the bool. True selects the root file filter;
        /// false offers the no-private-key filter plus all files.
        /// </summary>
        [RelayCommand]
        public async Task BrowseCertificateAsync(bool isRoot)
        {
            var topLevel = App.MainWindow;
            var storageProvider = topLevel.StorageProvider;
            var title = App.Translation("Certificate_Import_Server_Title");
            var filters = isRoot
                ? [AdminUtilityConstants.CertPrivateKeyPasswordProtectedFilter]
                : new[] { AdminUtilityConstants.CertNoPrivateKeyExtensionFilter, FilePickerFileTypes.All };

            // A null or empty path leaves every field unchanged.
            var path = await storageProvider.OpenFilePickerAsync(title, filters);
            if (!string.IsNullOrEmpty(path))
            {
                if (isRoot)
                {
                    RootPath = path;
                    // The password is cleared because the old one belonged to the previous file,
                    // and UseExistingInDb is reset so the next save uses LoadFromFile.
                    RootPass = string.Empty;
                }
                else
                {
                    CertPath = path;
                    CertPass = string.Empty;
                }
                UseExistingInDb = false;
            }
        }
    }
}
