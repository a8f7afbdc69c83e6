/*
 * Backs a dialog for choosing how the server HTTPS certificate is supplied: generated
 * automatically, imported from a password-protected file (possibly one already stored in the
 * database), or found by thumbprint in the My certificate store. The constructor reads the passed
 * CertificateImportAndBindInfo, selects the matching option and fills its fields. The dialog then
 * calls PrimaryActionAsync, which validates the chosen option and writes the outcome back into
 * that same info object. Browsing for a file replaces the path and resets the password and
 * database flag.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.AdminUtility.Extensions;
using Dratavo.IoT.AdminUtility.Validators;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.Common.Certificate.Validation;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Configuration;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.AdminUtility.Features.SystemConfigs;

public partial class SelectMsCertificateViewModel : ViewModelBase, IDialogContentViewModel
{
    [ObservableProperty]
    private string? _primaryActionText;

    [ObservableProperty]
    private bool? _primaryActionEnabled = true;

    [ObservableProperty]
    private string? _closeActionText;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _isSelectGenerate;

    [ObservableProperty]
    private bool _isSelectImport;

    [ObservableProperty]
    private bool _isSelectHash;

    /// <summary>
    /// Hash is required only while the hash option is selected; the file path and password below
    /// are required only while the import option is selected.
    /// </summary>
    [RequiredIf(nameof(IsSelectHash), true)]
    [NotifyDataErrorInfo]
    [ObservableProperty]
    private string _hash = default!;

    [RequiredIf(nameof(IsSelectImport), true)]
    [NotifyDataErrorInfo]
    [ObservableProperty]
    private string _certPath = default!;

    [RequiredIf(nameof(IsSelectImport), true)]
    [NotifyDataErrorInfo]
    [ObservableProperty]
    private string _certPass = default!;

    [ObservableProperty]
    private string? _errorMessage;

    public string? Title { get; set; }

    /// <summary>
    /// Returns false whenever a required field is missing or the certificate check fails, and true
    /// once HttpCertInfo has been updated.
    /// </summary>
    public Func<Task<bool>>? PrimaryActionAsync => ValidateAndSaveAsync;

    public Func<Task>? CloseActionAsync => null;

    public bool IsCancellable { get; set; } = false;

    public string? Subtitle { get; set; } = null;

    /// <summary>
    /// Decides whether a successful import is saved as UseExistingInDb or as Import, and is cleared
    /// whenever a new file is browsed.
    /// </summary>
    public bool UseExistingInDb { get; set; } = false;

    public X509Certificate2 RootCert { get; }

    public CertificateImportAndBindInfo HttpCertInfo { get; }

    public SelectMsCertificateViewModel(X509Certificate2 rootCert, CertificateImportAndBindInfo httpCertInfo)
    {
        RootCert = rootCert;
        HttpCertInfo = httpCertInfo;

        // Import and UseExistingInDb both select the import option and differ only in
        // UseExistingInDb; a mode not listed here leaves all three options unselected.
        switch (httpCertInfo.Mode)
        {
            case ServerCertificateMode.Auto:
                IsSelectGenerate = true;
                break;

            case ServerCertificateMode.Import:
                IsSelectImport = true;
                CertPath = HttpCertInfo.FilePath;
                CertPass = HttpCertInfo.Password;
                UseExistingInDb = false;
                break;

            case ServerCertificateMode.UseExistingInDb:
                IsSelectImport = true;
                CertPath = HttpCertInfo.FilePath;
                CertPass = HttpCertInfo.Password;
                UseExistingInDb = true;
                break;

            case ServerCertificateMode.ByHash:
                IsSelectHash = true;
                Hash = HttpCertInfo.CertHash;
                break;
        }
    }

    public async Task<bool> ValidateAndSaveAsync()
    {
        // Runs the RequiredIf rules first, so an empty field for the selected option fails before
        // any certificate work.
        ValidateAllProperties(true);

        if (HasErrors)
        {
            return false;
        }

        if (IsSelectGenerate)
        {
            HttpCertInfo.Mode = ServerCertificateMode.Auto;
        }
        else if (IsSelectImport)
        {
            // Mode is written to HttpCertInfo before the file is checked, so it stays changed even
            // when validation below fails.
            var mode = UseExistingInDb ? ServerCertificateMode.UseExistingInDb : ServerCertificateMode.Import;

            HttpCertInfo.Mode = mode;

            // The file must contain a private key, and only the chain check against the root is
            // skipped.
            var certValidationReq = new CertificateValidationRequest
            {
                Mode = mode,
                FilePath = CertPath,
                Password = CertPass,
                MustHavePrivateKey = true,
                RootToValidateAgainst = RootCert,
                SkipChainValidation = true
            };

            var result = CertificateHelper.ValidateCertificateFile(certValidationReq);

            if (!result.IsSuccess)
            {
                // Known errors map to a translation key held in the second tuple item; any other
                // error gets the generic invalid-certificate message.
                if (InstallerUiConstants.CertValidationErrorMap.TryGetValue(result.Error, out var errorMapping))
                {
                    ErrorMessage = App.Translation(errorMapping.Item2);
                    return false;
                }

                ErrorMessage = App.Translation("Certificate_InvalidCertificate");
                return false;
            }
            else
            {
                // Path and password reach HttpCertInfo only after the file passed validation.
                HttpCertInfo.FilePath = certValidationReq.FilePath;
                HttpCertInfo.Password = certValidationReq.Password;
            }
        }
        else if (IsSelectHash)
        {
            // The value returned by the store lookup is saved rather than the typed text; null
            // means no matching certificate was found.
            var val = CertificateHelper.CheckStoreForValidCertByHash(Hash, StoreName.My, out _);

            if (val is null)
            {
                ErrorMessage = App.Translation("Certificate_NotFoundThumbprint_Error");
                return false;
            }
            HttpCertInfo.Mode = ServerCertificateMode.ByHash;
            HttpCertInfo.CertHash = val;
        }
        return true;
    }

    /// <summary>
    /// Switching to any option clears an error left over from a previous attempt.
    /// </summary>
    partial void OnIsSelectGenerateChanged(bool value) => ErrorMessage = null;

    partial void OnIsSelectImportChanged(bool value) => ErrorMessage = null;
    partial void OnIsSelectHashChanged(bool value) => ErrorMessage = null;

    [RelayCommand]
    public async Task BrowseCertificateAsync()
    {
        // Relies on MainWindow being set and being a TopLevel.
        var storageProvider = ((TopLevel)App.MainWindow!).StorageProvider;

        var result = await storageProvider.OpenFilePickerAsync(
            App.Translation("Certificate_Import_Server_Title"),
            [AdminUtilityConstants.CertPrivateKeyPasswordProtectedFilter],
            null);

        // A null or empty result leaves the previous path and password unchanged.
        if (!string.IsNullOrEmpty(result))
        {
            CertPath = result;
            // The old password belonged to the previous file, and clearing UseExistingInDb makes
            // the next save validate this file as a fresh Import.
            CertPass = string.Empty;
            UseExistingInDb = false;
        }
    }
}
