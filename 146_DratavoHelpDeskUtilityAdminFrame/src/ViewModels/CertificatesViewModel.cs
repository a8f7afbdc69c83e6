/*
 * Backs the wizard page that shows which certificate the provider currently holds and lets the
 * user import one from a file, pick one from the certificate store, view its details, or run a
 * certificate health check. The certificate state lives in the provider. After each action,
 * UpdateCurrentCertificate reads back the provider's certificate, its ability to change, and its
 * conflict flag, then refreshes the bound properties. Importing or selecting marks a pending
 * change. ApplyChanges then binds that certificate to the machine and clears the pending change
 * through CleanUp. Saving is refused when there is no certificate or when validation reports any
 * error that is not a warning.
 */
namespace Dratavo.HelpDesk.Utility.Admin.Framework.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using log4net;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.PubSubEvents;
    using Dratavo.HelpDesk.Framework.Security;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Certificates;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Config;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Properties;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Tests;

    /// <summary>
    /// The view model for the Certificates wizard page.
    /// </summary>
    [ExportViewModel]
    public class CertificatesViewModel : HelpDeskPageViewModel
    {
        /// <summary>
        /// These resource keys are resolved through GetResource to style the certificate name box;
        /// the error style marks a missing or invalid certificate.
        /// </summary>
        private const string TextBoxStyle = "TextBoxStyle";
        private const string TextBoxErrorStyle = "TextBoxErrorStyle";

        /// <summary>
        /// Captured once at construction and used as the owner of every error message box this page
        /// shows.
        /// </summary>
        private readonly Window _ownerWindow;

        /// <summary>
        /// While this is empty, the CertificateName getter returns the Certificate_Name_Empty
        /// resource instead.
        /// </summary>
        private string _certificateName = string.Empty;
        private X509Certificate2 _certificate;
        private bool _isImportButtonEnabled;
        private Visibility _warningVisibility;
        private Visibility _viewDetailsVisibility;
        /// <summary>
        /// Set by import or select and cleared only by CleanUp; while it is true, ApplyChanges
        /// binds the provider's certificate before saving.
        /// </summary>
        private bool _hasImportedCertificate;
        private Style _certificateNameStyle;

        /// <summary>
        /// Initializes a new instance of the CertificatesViewModel.
        /// </summary>
        /// <param name="eventAggregator">The hosting applications event aggregator.</param>
        /// <param name="certificateProvider">The ICertificateProvider.</param>
        /// <param name="mutableConfig">The IMutableHelpDeskConfig.</param>
        /// <param name="liveConfig">The ILiveHelpDeskConfig.</param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="certificateProvider"/> is null.
        /// </exception>
        public CertificatesViewModel(
           IEventAggregator eventAggregator,
           ICertificateProvider certificateProvider,
           IMutableHelpDeskConfig mutableConfig,
           ILiveHelpDeskConfig liveConfig)
           : base(eventAggregator, mutableConfig)
        {
            if (certificateProvider == null)
            {
                throw new ArgumentNullException("certificateProvider");
            }

            LiveConfig = liveConfig;
            CertificateProvider = certificateProvider;
            // The initial load of the provider state and the command setup run between setting and
            // clearing SupressPropertyNotifications.
            SupressPropertyNotifications = true;
            _ownerWindow = Application.Current.MainWindow;

            // The provider's certificate is read before the commands exist, so the bound
            // properties start with the current values.
            UpdateCurrentCertificate();
            CertificateHealthCheck = new HealthCheck();

            ImportButtonCommand = new DelegateCommand(ImportCertificate);
            ViewDetailsCommand = new DelegateCommand(ViewCertificateDetails);
            RunTestCommand = new DelegateCommand(OnRunTest);
            SelectButtonCommand = new DelegateCommand(SelectCertificateFromStore);
            SupressPropertyNotifications = false;
        }

        /// <summary>
        /// Gets the ImportButtonCommand.
        /// </summary>
        public DelegateCommandBase ImportButtonCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="SelectButtonCommand"/>.
        /// </summary>
        public DelegateCommandBase SelectButtonCommand { get; private set; }

        /// <summary>
        /// Gets the ViewDetailsCommand.
        /// </summary>
        public DelegateCommandBase ViewDetailsCommand { get; private set; }

        /// <summary>
        /// Gets the Visibility of the view details button.
        /// </summary>
        public Visibility ViewDetailsVisibility
        {
            get
            {
                return _viewDetailsVisibility;
            }
            private set
            {
                if (_viewDetailsVisibility != value)
                {
                    _viewDetailsVisibility = value;
                    NotifyPropertyChanged("ViewDetailsVisibility");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the import button is enabled.
        /// </summary>
        public bool IsImportButtonEnabled
        {
            get
            {
                return _isImportButtonEnabled;
            }

            private set
            {
                if (_isImportButtonEnabled != value)
                {
                    _isImportButtonEnabled = value;
                    NotifyPropertyChanged("IsImportButtonEnabled");
                }
            }
        }

        /// <summary>
        /// Gets the certificate name.
        /// </summary>
        public string CertificateName
        {
            get
            {
                return !string.IsNullOrEmpty(_certificateName)
                   ? _certificateName
                   : Resources.Certificate_Name_Empty;
            }

            private set
            {
                // The comparison ignores case, so a new name that differs only in case, such as
                // "server" against "Server", is neither stored nor announced.
                if (!string.Equals(value, _certificateName, StringComparison.OrdinalIgnoreCase))
                {
                    _certificateName = value;

                    NotifyPropertyChanged("CertificateName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the certificate conflict warning text visibility.
        /// </summary>
        public Visibility ConflictingCertificateWarningVisibility
        {
            get
            {
                return _warningVisibility;
            }

            set
            {
                if (value != _warningVisibility)
                {
                    _warningVisibility = value;
                    // The message is raised together with the visibility because its text reads
                    // the current consolidated port, so it refreshes whenever the warning appears.
                    NotifyPropertyChanged("ConflictingCertificateWarningMesssage");
                    NotifyPropertyChanged("ConflictingCertificateWarningVisibility");
                }
            }
        }

        /// <summary>
        /// Gets the conflicting certificate warning message.
        /// </summary>
        public string ConflictingCertificateWarningMesssage
        {
            get
            {
                return string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.Certificate_Conflict_Warning,
                    MutableConfig.GetConsolidatedPortNumber().GetValueOrDefault());
            }
        }

        /// <summary>
        /// Gets the Certificate Name style.
        /// </summary>
        public Style CertificateNameStyle
        {
            get
            {
                return _certificateNameStyle;
            }

            private set
            {
                // Styles come from resources, so a reference comparison is enough to detect a
                // change.
                if (!ReferenceEquals(_certificateNameStyle, value))
                {
                    _certificateNameStyle = value;
                    NotifyPropertyChanged("CertificateNameStyle");
                }
            }
        }

        /// <summary>
        /// Gets the health check for the certificate.
        /// </summary>
        public HealthCheck CertificateHealthCheck { get; private set; }

        /// <summary>
        /// Gets the run test command.
        /// </summary>
        public DelegateCommandBase RunTestCommand { get; private set; }

        /// <summary>
        /// Gets or sets the certificate.
        /// </summary>
        private X509Certificate2 Certificate
        {
            get
            {
                return _certificate;
            }

            set
            {
                // Every assignment, even of the same certificate, revalidates the certificate and
                // recomputes the displayed name and style.
                _certificate = value;
                UpdateCurrentCertificateName();
            }
        }

        /// <summary>
        /// Gets the ILiveHelpDeskConfig.
        /// </summary>
        private ILiveHelpDeskConfig LiveConfig { get; set; }

        /// <summary>
        /// Gets the ICertificateProvider.
        /// </summary>
        private ICertificateProvider CertificateProvider { get; set; }

        /// <inheritdoc />
        public override bool ApplyChanges()
        {
            // Re-reads the provider first, so validation uses the certificate the provider holds
            // now.
            UpdateCurrentCertificate();

            if (Certificate == null)
            {
                ShowErrorMessage(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Prompt_Ports_No_Certificate_Bound,
                        MutableConfig.GetConsolidatedPortNumber().GetValueOrDefault()));
                return false;
            }

            IReadOnlyCollection<Exception> errors = CertificateProvider.ValidateCertificate(Certificate);

            // Counts only exceptions that are not WarningException; one warning plus one other
            // error sums to 1 and blocks saving, while warnings alone sum to 0 and let it proceed.
            if (errors.Sum(e =>
            {
                return e is WarningException ? 0 : 1;
            }) > 0)
            {
                string messages = CertificateProvider.GetFormattedCertificateErrors(errors);

                ShowErrorMessage(
                    string.Format(
                        CultureInfo.CurrentCulture, 
                        Resources.Error_Bound_Certifcate_Issues, 
                        MutableConfig.GetConsolidatedPortNumber().GetValueOrDefault(), 
                        messages));

                return false;
            }

            // Binding is needed only when the user imported or selected a certificate; otherwise
            // the current certificate is just validated and saved as is.
            if (_hasImportedCertificate)
            {
                if (!BindCertificate())
                {
                    // A failed bind refreshes the view but skips CleanUp, so the pending flag
                    // stays set and the next ApplyChanges tries the bind again.
                    UpdateCurrentCertificate();
                    return false;
                }

                // After a successful bind, CleanUp clears the pending flag, calls RevokeChange on
                // the provider and reloads the certificate state.
                CleanUp();
            }
            
            UpdateCurrentCertificate();

            // The base save runs only after the certificate checks and any binding have succeeded.
            return base.ApplyChanges();
        }

        /// <inheritdoc />
        protected override void OnPageLoad()
        {
            base.OnPageLoad();
            UpdateCurrentCertificate();
        }

        /// <inheritdoc />
        protected override async Task OnRunHealthChecks()
        {
            // Returns at once while a run is in progress, so repeated requests never start
            // overlapping certificate tests.
            if (CertificateHealthCheck.Status.IsTestRunning)
            {
                return;
            }

            // The test uses the live config's file server port, not the port pending in the
            // mutable config.
            await CertificateHealthCheck.RunTest(new CertificateTest(LiveConfig.FileServerConfig.Port, CertificateProvider));
        }

        /// <summary>
        /// Updates the certificate name based on the currently selected certificate.
        /// </summary>
        private void UpdateCurrentCertificateName()
        {
            // Stays false when there is no certificate, which then falls through to the
            // Certificate_Not_Found text and the error style.
            bool hasValidationErrors = false;

            if (Certificate != null)
            {
                IReadOnlyCollection<Exception> errors = CertificateProvider.ValidateCertificate(Certificate);

                hasValidationErrors = errors.Sum(e =>
                {
                    return e is WarningException ? 0 : 1;
                }) > 0;
            }

            // A certificate that exists but has non-warning errors shows the invalid-certificate
            // text instead of its name.
            if (hasValidationErrors)
            {
                CertificateName = Resources.Error_Certificate_Not_Valid;
                CertificateNameStyle = GetResource(TextBoxErrorStyle) as Style;
                
                return;
            }

            // Passing false asks for the subject's simple name rather than the issuer's.
            CertificateName = Certificate == null
                ? Resources.Certificate_Not_Found
                : Certificate.GetNameInfo(X509NameType.SimpleName, false);

            CertificateNameStyle = GetResource(Certificate == null ? TextBoxErrorStyle : TextBoxStyle) as Style;
        }

        /// <summary>
        /// Updates the current certificate.
        /// </summary>
        private void UpdateCurrentCertificate()
        {
            Certificate = CertificateProvider.Certificate;
            IsImportButtonEnabled = CertificateProvider.IsAbleToChangeCertificate();

            bool isCertificateConflict = CertificateProvider.IsConflictCertificate();

            ConflictingCertificateWarningVisibility = isCertificateConflict ? Visibility.Visible : Visibility.Collapsed;

            // The details button is hidden when there is no certificate, which matches the null
            // guard in ViewCertificateDetails.
            ViewDetailsVisibility = Certificate == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Imports the certificate file.
        /// </summary>
        private void ImportCertificate()
        {
            try
            {
                // Only a true return marks a pending change and refreshes the page; a false return
                // leaves the state untouched.
                if (CertificateProvider.GetCertificateFile())
                {
                    _hasImportedCertificate = true;
                    UpdateCurrentCertificate();
                }
            }
            catch (CryptographicException cre)
            {
                // Only cryptographic failures are turned into a message box here; other exceptions
                // propagate to the command's caller.
                ShowErrorMessage(cre.Message);
            }
        }

        /// <summary>
        /// Selects a certificate from the certificat store.
        /// </summary>
        private void SelectCertificateFromStore()
        {
            try
            {
                // As with file import, a true return marks the selected certificate as a pending
                // change to bind on ApplyChanges.
                if (CertificateProvider.GetCertificateFromCertificateStore())
                {
                    _hasImportedCertificate = true;
                    UpdateCurrentCertificate();
                }
            }
            catch (CryptographicException cre)
            {
                ShowErrorMessage(cre.Message);
            }
        }

        /// <summary>
        /// Displays the certificate details.
        /// </summary>
        private void ViewCertificateDetails()
        {
            if (Certificate != null)
            {
                // Opens the system certificate dialog, with the process main window handle as its
                // parent.
                X509Certificate2UI.DisplayCertificate(Certificate, Process.GetCurrentProcess().MainWindowHandle);
            }
        }

        /// <summary>
        /// Bind the new certificate to the machine.
        /// </summary>
        private bool BindCertificate()
        {
            try
            {
                return CertificateProvider.BindCertificate();
            }
            catch (Exception exp)
            {
                ShowErrorMessage(exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the health checks.
        /// </summary>
        private async void OnRunTest()
        {
            // Handler for RunTestCommand; it hands off to the base RunHealthChecks, which leads to
            // OnRunHealthChecks above.
            await RunHealthChecks();
        }

        /// <summary>
        /// Shows the error message.
        /// </summary>
        /// <param name="message">Message to show.</param>
        private void ShowErrorMessage(string message)
        {
            MessageBox.Show(_ownerWindow, message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Clears the pending certificate change.
        /// </summary>
        private void CleanUp()
        {
            // Clears the pending flag and has the provider drop its pending change, then reloads
            // so the page shows the provider's certificate again.
            _hasImportedCertificate = false;
            CertificateProvider.RevokeChange();
            UpdateCurrentCertificate();
        }
    }
}
