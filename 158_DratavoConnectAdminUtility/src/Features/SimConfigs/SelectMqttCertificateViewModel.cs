/*
 * Backs a dialog where the user chooses no MQTT certificates, a root certificate only, or a root
 * plus a client certificate. The constructor picks the starting mode from the paths it is given
 * and fills the path and password fields. It also builds Root and Client from those paths. The
 * primary action, ValidateAndSaveAsync, clears Root and Client and runs the field validation
 * rules. It then loads each chosen file as an X509Certificate2 and sets Root or Client only after
 * that load succeeds. BrowseCertificateAsync puts a picked file into the root or client fields.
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
using Dratavo.Connect.Installer.Common;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs
{
    public partial class SelectMqttCertificateViewModel : ViewModelBase, IDialogContentViewModel
    {
        [ObservableProperty]
        private string? _primaryActionText;
        [ObservableProperty] private bool? _primaryActionEnabled = true;
        [ObservableProperty]
        private string? _closeActionText;
        [ObservableProperty]
        private bool _isLoading;

        [ObservableProperty]
        private bool _isSelectNoCertificates;
        [ObservableProperty]
        private bool _isSelectRootOnly;
        [ObservableProperty]
        private bool _isSelectRootAndClient;
        /// <summary>
        /// Required only while a mode that uses a root certificate is selected, so the
        /// no-certificates mode passes validation with these fields empty.
        /// </summary>
        [NotifyDataErrorInfo]
        [RequiredIf(nameof(IsSelectRootOnly), true)]
        [RequiredIf(nameof(IsSelectRootAndClient), true)]
        [ObservableProperty]
        private string _rootPath;
        [NotifyDataErrorInfo]
        [RequiredIf(nameof(IsSelectRootOnly), true)]
        [RequiredIf(nameof(IsSelectRootAndClient), true)]
        [ObservableProperty]
        private string _rootPass;
        [NotifyDataErrorInfo]
        [RequiredIf(nameof(IsSelectRootAndClient), true)]
        [ObservableProperty]
        private string _certPath;
        [NotifyDataErrorInfo]
        [RequiredIf(nameof(IsSelectRootAndClient), true)]
        [ObservableProperty]
        private string _certPass;
        [ObservableProperty]
        private string _errorMessage;
        [ObservableProperty]
        private string _selectionDescription = "No certificates selected";

        public string Title { get; set; }
        public Func<Task<bool>> PrimaryActionAsync => ValidateAndSaveAsync;
        public Func<Task> CloseActionAsync => null;
        public bool IsCancellable { get; set; }
        public string? Subtitle { get; set; }
        public bool UseExistingInDb { get; set; } = false;

        /// <summary>
        /// Filled by the constructor and by ValidateAndSaveAsync; both are null after a failed
        /// validation.
        /// </summary>
        public CertificateImportAndBindInfo? Root;
        public CertificateImportAndBindInfo? Client;
        
        private DialogService DialogService { get; }

        public SelectMqttCertificateViewModel(DialogService dialogService, string? rootPath, string? rootPass, string? clientPath, string? clientPass)
        {
            DialogService = dialogService;

            // Pre-populate from existing paths (defaults if no paths provided)
            if (!string.IsNullOrEmpty(rootPath) && !string.IsNullOrEmpty(clientPath))
            {
                IsSelectRootAndClient = true;
                RootPath = rootPath;
                RootPass = rootPass;
                Root = new CertificateImportAndBindInfo
                {
                    FilePath = RootPath,
                    Password = RootPass
                };
                CertPath = clientPath;
                CertPass = clientPass;
                Client = new CertificateImportAndBindInfo
                {
                    FilePath = CertPath,
                    Password = CertPass
                };
                SelectionDescription = "Root and Client certificates selected";
                return;
            }

            // A client path given without a root path is ignored: with rootPath null and
            // clientPath set, control falls through to the no-certificates mode.
            if (!string.IsNullOrEmpty(rootPath))
            {
                IsSelectRootOnly = true;
                RootPath = rootPath;
                RootPass = rootPass;
                Root = new CertificateImportAndBindInfo
                {
                    FilePath = RootPath,
                    Password = RootPass
                };
                SelectionDescription = "Root certificate selected";
                return;
            }

            IsSelectNoCertificates = true;
            SelectionDescription = "No certificates selected";
        }
        
        // Invoked as the dialog's primary action
        public async Task<bool> ValidateAndSaveAsync()
        {
            // Earlier results are discarded first, so returning false always leaves Client null
            // and leaves Root null unless the root certificate loaded.
            Root = null;
            Client = null;
            ErrorMessage = null;
            SelectionDescription = "No certificates selected";

            // Runs the RequiredIf rules against the current mode; a missing required path or
            // password stops here before any file is opened.
            ValidateAllProperties();
            if (HasErrors)
            {
                return false;
            }

            if (IsSelectNoCertificates)
            {
                return true;
            }
            
            // The root-only and root-and-client modes both reach this point, so the root file is
            // checked in either case.
            try
            {
                if (!string.IsNullOrEmpty(RootPass))
                {
                    // The certificate is built only to prove the file can be read with this
                    // password and is discarded at once; an empty password uses the password-less
                    // constructor.
                    _ = new X509Certificate2(RootPath, RootPass);
                }
                else
                {
                    _ = new X509Certificate2(RootPath);
                }
                
                SelectionDescription = "Root certificate selected";
                Root = new CertificateImportAndBindInfo
                {
                    FilePath = RootPath,
                    Password = RootPass
                };
            }
            catch (Exception)
            {
                ErrorMessage = "Invalid Root Certificate";
                return false;
            }

            // Root has already been set at this point, so a client failure returns false with Root
            // filled, Client null and the description still reading root only.
            if (IsSelectRootAndClient)
            {
                try
                {
                    if (!string.IsNullOrEmpty(CertPass))
                    {
                        _ = new X509Certificate2(CertPath, CertPass);
                    }
                    else
                    {
                        _ = new X509Certificate2(CertPath);
                    }
                    
                    SelectionDescription = "Root and Client certificates selected";
                    Client = new CertificateImportAndBindInfo
                    {
                        FilePath = CertPath,
                        Password = CertPass
                    };
                }
                catch (Exception)
                {
                    ErrorMessage = "Invalid Client Certificate";
                    return false;
                }
            }

            return true;
        }

        [RelayCommand]
        public async Task BrowseCertificateAsync(bool isRoot)
        {
            IStorageProvider storageProvider = App.MainWindow.StorageProvider;

            var title = App.Translation("Certificate_Import_Server_Title");
            // The root picker offers a single filter; the client picker offers its filter plus all
            // files.
            var filters = isRoot
                ? new[]
                {
                    AdminUtilityConstants.CertPrivateKeyPasswordProtectedFilter
                }
                : new[]
                {
                    AdminUtilityConstants.CertNoPrivateKeyExtensionFilter, FilePickerFileTypes.All
                };

            var filePath = await storageProvider.OpenFilePickerAsync(title, filters);
            // A cancelled picker yields an empty path and leaves every field unchanged.
            if (!string.IsNullOrEmpty(filePath))
            {
                if (isRoot)
                {
                    RootPath = filePath;
                    // The password is cleared because the earlier one belonged to the previously
                    // chosen file.
                    RootPass = string.Empty;
                }
                else
                {
                    CertPath = filePath;
                    CertPass = string.Empty;
                }

                // Picking a new file means the selection no longer refers to what is already
                // stored.
                UseExistingInDb = false;
            }
        }


        /// <summary>
        /// Changing the mode clears the error left by an earlier failed attempt.
        /// </summary>
        partial void OnIsSelectNoCertificatesChanged(bool value) => ErrorMessage = null;
        partial void OnIsSelectRootOnlyChanged(bool value) => ErrorMessage = null;
        partial void OnIsSelectRootAndClientChanged(bool value) => ErrorMessage = null;
    }
}
