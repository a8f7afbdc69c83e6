/*
 * Backs a dialog where the HTTP server certificate is chosen in one of three ways: use the root
 * certificate, import a file with its password, or name a certificate already in the personal
 * store by its hash. The constructor reads the current mode from the shared
 * CertificateImportAndBindInfo and preselects the matching option and fields.
 * ValidateAndSaveAsync, exposed as the primary action, checks the required fields and validates
 * the chosen certificate. It then writes the accepted values back into that same object and may
 * ask the user to confirm certificate warnings. When a check fails, ErrorMessage holds the
 * translated reason.
 */
using System.Runtime.CompilerServices;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.Extensions;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Certificate.Validation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.UserInteraction;
using System.Security.Cryptography.X509Certificates;
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class SelectMsCertificateViewModel : ViewModelBase, IDialogContentViewModel
{
    [ObservableProperty]
    private string _primaryActionText;

    [ObservableProperty]
    private string _closeActionText;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool? _primaryActionEnabled = true;

    public string Title { get; set; }

    /// <summary>
    /// The dialog's primary action is the full validation and save, so its bool result is the
    /// outcome of ValidateAndSaveAsync.
    /// </summary>
    public Func<Task<bool>>? PrimaryActionAsync => ValidateAndSaveAsync;

    public Func<Task>? CloseActionAsync => null;

    public bool IsCancellable { get; set; } = false;

    [ObservableProperty]
    private bool _isSelectGenerate;

    [ObservableProperty]
    private bool _isSelectImport;

    [ObservableProperty]
    private bool _isSelectHash;

    /// <summary>
    /// Hash is required only while the hash option is selected, and its errors are raised through
    /// the data error notifications.
    /// </summary>
    [ObservableProperty]
    [RequiredIf("IsSelectHash", true)]
    [NotifyDataErrorInfo]
    private string? _hash;

    /// <summary>
    /// The path and password are required only while the import option is selected.
    /// </summary>
    [ObservableProperty]
    [RequiredIf("IsSelectImport", true)]
    [NotifyDataErrorInfo]
    private string? _certPath;

    [ObservableProperty]
    [RequiredIf("IsSelectImport", true)]
    [NotifyDataErrorInfo]
    private string? _certPass;

    [ObservableProperty]
    private string? _errorMessage;

    public string? Subtitle { get; set; }

    /// <summary>
    /// Picks between the two file modes when saving, and is reset to false whenever a new file is
    /// browsed.
    /// </summary>
    public bool UseExistingInDb { get; set; }

    public X509Certificate2? RootCert { get; }
    public CertificateImportAndBindInfo HttpCertInfo { get; }

    /// <summary>
    /// Result of the last successful check of the chosen certificate; null for a generated one.
    /// </summary>
    public CertificateValidationResult? ValidationResult { get; private set; }

    private DialogService DialogService { get; }

    public SelectMsCertificateViewModel(DialogService dialogService, X509Certificate2? rootCert, CertificateImportAndBindInfo httpCertInfo)
    {
        DialogService = dialogService;
        RootCert = rootCert;
        HttpCertInfo = httpCertInfo;
        // For example, LoadFromFileUseExistingInDb selects import, copies the stored path and
        // password, and sets UseExistingInDb to true. A mode not listed here leaves all three
        // options unselected.
        switch (httpCertInfo.Mode)
        {
            case ServerCertificateMode.UseRootCert:
                IsSelectGenerate = true;
                break;
            case ServerCertificateMode.LoadFromFile:
            case ServerCertificateMode.LoadFromFileUseExistingInDb:
                IsSelectImport = true;
                CertPath = HttpCertInfo.FilePath;
                CertPass = HttpCertInfo.Password;
                if(httpCertInfo.Mode == ServerCertificateMode.LoadFromFile)
                    UseExistingInDb = false;
                else
                    UseExistingInDb = true;
                break;
            case ServerCertificateMode.UsePreInstalled:
                IsSelectHash = true;
                Hash = HttpCertInfo.CertHash;
                break;
        }
    }

    public async Task<bool> ValidateAndSaveAsync()
    {
        ErrorMessage = null;

        // Rechecks every validated field so the RequiredIf rules match the current selection. Any
        // error returns before HttpCertInfo is changed.
        ValidateAllProperties(true);
        if (HasErrors)
        {
            return false;
        }

        CertificateValidationResult? validationResult = null;
        if (IsSelectGenerate)
        {
            // The generated option needs no certificate check, so validationResult stays null and
            // ValidationResult ends up null.
            HttpCertInfo.Mode = ServerCertificateMode.UseRootCert;
        }
        else if (IsSelectImport)
        {
            ServerCertificateMode mode = UseExistingInDb ? ServerCertificateMode.LoadFromFileUseExistingInDb : ServerCertificateMode.LoadFromFile;
            // The mode is stored before the file is checked, while the path and password are
            // copied only after the check succeeds.
            HttpCertInfo.Mode = mode;
            CertificateValidationRequest certValidationInfo = new CertificateValidationRequest() 
            {
                Mode = mode,
                FilePath = CertPath,
                Password = CertPass,
                MustHavePrivateKey = true,
                RootToValidateAgainst = RootCert,
                SkipChainValidation = true
            };
            // The file must hold a private key. Chain validation is skipped, and RootCert is
            // passed along with the request.
            validationResult = CertificateHelper.ValidateCertificateFile(certValidationInfo);            
            if (!validationResult.IsSuccess)
            {
                SetCertValidationErrorMessage(validationResult);
                return false;
            }
            HttpCertInfo.FilePath = certValidationInfo.FilePath;
            HttpCertInfo.Password = certValidationInfo.Password;
        }
        else if (IsSelectHash)
        {
            // Looks the hash up in the personal (My) store. Binding, password and chain checks are
            // skipped, but a private key is still required.
            CertificateValidationRequest validationInfo = new()
            {
                Mode = ServerCertificateMode.UsePreInstalled,
                CertHash = Hash,
                IsCustomRoot = false,
                SkipBinding = true,
                MustHavePrivateKey = true,
                SkipPasswordValidation = true,
                SkipChainValidation = true
            };
            validationResult = CertificateHelper.ValidateCertificateFromStore(validationInfo, StoreName.My);
            if (!validationResult.IsSuccess)
            {
                SetCertValidationErrorMessage(validationResult);
                return false;
            }
            // Unlike import, both the mode and the hash are written only after a successful check.
            HttpCertInfo.Mode = validationInfo.Mode;           
            HttpCertInfo.CertHash = validationInfo.CertHash;
        }
        ValidationResult = validationResult;
        // The result may carry warnings that need confirmation; for the generate option it is
        // null. Declining returns false, but HttpCertInfo already holds the new values by then.
        if (CertificateWarningsUi.TryGetWarningMessage(App.Translation, out var title, out var description, validationResult))
        {
            if (!await DialogService.AskConfirmWarningMessageBoxAsync(description, title))
            {
                return false;
            }
        }
        return true;
    }

    private void SetCertValidationErrorMessage(CertificateValidationResult validationResult)
    {
        var defaultMsgId = "Certificate_InvalidCertificate";
        // Maps the error code to the second item of the matching tuple as a message id, and falls
        // back to Certificate_InvalidCertificate for unmapped errors.
        var msgId = InstallerUiConstants.CertValidationErrorMap.TryGetValue(validationResult.Error, out var match)
            ? match.Item2
            : defaultMsgId;
        ErrorMessage = App.Translation(msgId);
    }

    [RelayCommand]
    public async Task BrowseCertificateAsync()
    {
        var filePath = await App.MainWindow.StorageProvider.OpenFilePickerAsync(
            App.Translation("Certificate_Import_Server_Title"),
            [AdminUtilityConstants.CertPrivateKeyPasswordProtectedFilter]);
        // An empty result leaves the fields as they were. A new file clears the password and
        // UseExistingInDb, so saving then uses LoadFromFile.
        if (!string.IsNullOrEmpty(filePath))
        {
            CertPath = filePath;
            CertPass = string.Empty;
            UseExistingInDb = false;
        }
    }

    /// <summary>
    /// Switching options clears any error left over from the previous choice.
    /// </summary>
    partial void OnIsSelectGenerateChanged(bool value)
    {
        ErrorMessage = null;
    }
    partial void OnIsSelectImportChanged(bool value)
    {
        ErrorMessage = null;
    }
    partial void OnIsSelectHashChanged(bool value)
    {
        ErrorMessage = null;
    }
}
