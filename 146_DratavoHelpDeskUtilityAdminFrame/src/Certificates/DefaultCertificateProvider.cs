namespace Dratavo.HelpDesk.Utility.Admin.Framework.Certificates
{
    #region Imported Namespaces

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Windows;
    using System.Windows.Interop;
    using Config;
    using Dratavo.HelpDesk.Framework.Core;
    using Microsoft.Win32;
    using Properties;
    using Dratavo.RemoteControl.Cryptography;
    using UserControls;

    #endregion

    /// <summary>
    /// SSL certificate provider used to manage any changes.
    /// </summary>
    public class DefaultCertificateProvider : ICertificateProvider
    {
        #region Fields

        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DefaultCertificateProvider));

        /// <summary>
        /// Main window.
        /// </summary>
        private readonly Window _mainWindow;

        /// <summary>
        /// Helpdesk config.
        /// </summary>
        private readonly IMutableHelpDeskConfig _config;

        /// <summary>
        /// Certificate in use. (may not be bound yet)
        /// </summary>
        private X509Certificate2 _currentCertificate;

        /// <summary>
        /// Path of the certificate to be imported.
        /// </summary>
        private string _importCertificatePath;

        /// <summary>
        /// Determines whether the current certificate is from certificate store or imported.
        /// </summary>
        private bool _isCertificateFromStore;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultCertificateProvider"/> class.
        /// </summary>
        /// <param name="config">The config.</param>
        public DefaultCertificateProvider(IMutableHelpDeskConfig config)
        {
            _config = config;
            _mainWindow = Application.Current.MainWindow;

            // The config is given this provider at construction, so the config can reach it.
            _config.SetCertificateProvider(this);
        }

        #region Public Methods and Operators

        /// <summary>
        /// Gets the current certificate (the selected one, or the bound one when none is selected).
        /// </summary>
        public X509Certificate2 Certificate
        {
            // When no selection is pending, this re-reads the binding and overwrites
            // _currentCertificate, so the value always follows the certificate actually bound to
            // the port.
            get
            {
                if (!HasImportCertificate())
                {
                    _currentCertificate = GetBoundCertificate();
                }

                return _currentCertificate;
            }
        }

        /// <summary>
        /// Validates the certificate.
        /// </summary>
        /// <param name="certificate">The certificate to validate.</param>
        /// <returns>List of errors</returns>
        /// <exception cref="System.ArgumentNullException">certificate</exception>
        public IReadOnlyCollection<Exception> ValidateCertificate(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            var exceptions = new List<Exception>();

            // check if the certificate is still valid
            if (certificate.NotAfter < DateTime.Now)
            {
                exceptions.Add(new InvalidOperationException(Resources.Error_Certificate_Expired));
            }

            // check if the certificate is not valid yet
            if (certificate.NotBefore > DateTime.Now)
            {
                exceptions.Add(
                    new InvalidOperationException(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.Error_Certificate_Not_Before,
                            certificate.NotBefore)));
            }

            var certApplicableNamePrefix = certificate.GetNameInfo(X509NameType.SimpleName, false);
            // The name check passes on an exact match, or on a wildcard whose "*" is replaced by
            // the first label of this machine's FQDN. For example, with FQDN "hd.example.com",
            // "*.example.com" becomes "hd.example.com" and matches. An empty name always produces
            // the warning. A mismatch is only a warning, so the user can still accept it.
            if (string.IsNullOrEmpty(certApplicableNamePrefix) ||
                (_config.FullyQualifiedDomainName.Equals(certApplicableNamePrefix, StringComparison.OrdinalIgnoreCase) == false &&
                 _config.FullyQualifiedDomainName.Equals(
                     certApplicableNamePrefix.Replace(
                         "*",
                         _config.FullyQualifiedDomainName.Split('.').FirstOrDefault()),
                     StringComparison.OrdinalIgnoreCase) == false))
            {
                exceptions.Add(
                    new WarningException(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.Warning_Certificate_Name_Mismatch,
                            certApplicableNamePrefix,
                            _config.FullyQualifiedDomainName)));
            }

            // The chain is built in the machine context and revocation is not checked, so an
            // unreachable revocation server cannot produce a warning here.
            var chain = new X509Chain(true)
            {
                ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck }
            };

            // A failed build adds one general warning, then one more warning for each chain status
            // that carries text.
            if (!chain.Build(certificate))
            {
                exceptions.Add(new WarningException(Resources.Warning_Certificate_Chain));
                if (chain.ChainStatus.Length > 0)
                {
                    foreach (var status in chain.ChainStatus)
                    {
                        if (!string.IsNullOrEmpty(status.StatusInformation))
                        {
                            exceptions.Add(new WarningException(status.StatusInformation));
                        }
                    }
                }
            }

            return exceptions;
        }

        /// <summary>
        /// Opens the certificate window to select a certificate file.
        /// </summary>
        /// <returns>whether the certificate file is selected</returns>
        public bool GetCertificateFile()
        {
            string certificatePath = string.Empty;
            string certificatePassword = string.Empty;

            // When a certificate is already bound, the user must confirm replacing it before
            // choosing a new one. Answering no aborts the change.
            if (GetBoundCertificate() != null)
            {
                var message = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.Certificate_Conflict_Prompt,
                    _config.GetConsolidatedPortNumber().GetValueOrDefault());

                if (!ShowWarningPrompt(message))
                {
                    return false;
                }
            }

            var certOpenFileDialog = new OpenFileDialog
            {
                Filter =
                    Resources.CertificateFileTypePersonalInformation
                    + "(*.pfx, *.p12)|*.pfx;*.p12"
            };

            var certOpenFileDialogResult = certOpenFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true means a file was
            // chosen.
            if (certOpenFileDialogResult != null && (certOpenFileDialogResult.HasValue &&
                                                     certOpenFileDialogResult.Value))
            {
                certificatePath = certOpenFileDialog.FileName;
                if (!string.IsNullOrEmpty(certificatePath))
                {
                    certificatePassword = CertificatePasswordWindow.GetCertificatePassword();
                    // A null password means the password window was cancelled. An empty password
                    // is still passed on.
                    if (certificatePassword != null)
                    {
                        return SetCertificateFromFile(certificatePath, certificatePassword);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether this instance is able to change certificate.
        /// </summary>
        /// <returns>whether FQDN belongs to this machine and HDU port does not clash with MC port.</returns>
        public bool IsAbleToChangeCertificate()
        {
            var fullyQualifiedDomainName = _config.FullyQualifiedDomainName;

            // make sure what is being bound to is this device
            var hdarestapi = _config.RestApis.RestApis.GetConfig("mobiControlRestApi");
            var mcBaseUri = new Uri(hdarestapi.BaseUri);
            // If the REST API host is another machine, its port cannot clash on this device, so a
            // change is allowed. For localhost or this FQDN, the ports must differ and the
            // help-desk port must be set. For example, 443 and 443 gives false.
            if (
                !mcBaseUri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                && !mcBaseUri.Host.Equals(fullyQualifiedDomainName, StringComparison.OrdinalIgnoreCase)
               )
            {
                return true;
            }

            var mcPortNumber = hdarestapi.PortNumber;
            var hduPortNumber = _config.GetConsolidatedPortNumber().GetValueOrDefault();
            return hduPortNumber != 0 && mcPortNumber != hduPortNumber;
        }
        
        /// <summary>
        /// Determines whether the selected certificate differs from the bound one.
        /// </summary>
        /// <returns>whether the selected certificate conflicts with the bound certificate.</returns>
        public bool IsConflictCertificate()
        {
            // Without a pending import, or without any current binding, there is nothing to
            // conflict with.
            if (HasImportCertificate())
            {
                var boundCertificate = GetBoundCertificate();
                if (boundCertificate != null)
                {
                    return !_currentCertificate.Equals(boundCertificate);
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Binds the certificate.
        /// </summary>
        /// <returns>true when success</returns>
        /// <exception cref="System.InvalidOperationException">no certificate has been selected</exception>
        public bool BindCertificate()
        {
            // Binding needs a pending selection: either a store pick or a file path, plus the
            // certificate itself.
            if (_currentCertificate == null || (HasImportCertificate() == false))
            {
                throw new InvalidOperationException();
            }

            if (IsAbleToChangeCertificate() == false)
            {
                throw new CryptographicException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Certificate_Same_Port_As_MC,
                        _config.GetConsolidatedPortNumber().GetValueOrDefault()));
            }

            // valid MS port number consolidated from the back-end database that is already committed.
            var portNumber = _config.GetConsolidatedPortNumber().GetValueOrDefault();

            // Zero or a missing consolidated port means there is no port to bind to.
            if (portNumber <= 0)
            {
                throw new CryptographicException(
                    Resources.Certificate_Binding_Error_Invalid_Port_Number);
            }

            // there is no change
            if (_currentCertificate.Equals(GetBoundCertificate()))
            {
                return true;
            }

            // Only file imports are added to the LocalMachine My store, because the binding needs
            // the certificate in that store. The flag records whether this call added it, so a
            // rollback removes only what this call added and never a certificate that was already
            // there.
            var importingCertificate = _currentCertificate;
            var isCertificatePreviouslyAddedToStore = true;

            // we need the certificate in store
            if (_isCertificateFromStore == false)
            {
                var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                if (store.Certificates.Contains(importingCertificate) == false)
                {
                    store.Add(importingCertificate);
                    isCertificatePreviouslyAddedToStore = false;
                }

                store.Close();
            }

            // store is potentially updated with certificate now
            var boundCertificate = GetBoundCertificate();
            using (var manager = new X509CertificateBindingManager())
            {
                try
                {
                    manager.SetBinding(portNumber, importingCertificate);

                    return true;
                }
                catch (Exception exception)
                {
                    Log.Error("Failed to bind certificate.", exception);
                    // When nothing was bound before, there is nothing to restore and the port is
                    // left as the failed call left it.
                    if (boundCertificate != null)
                    {
                        manager.SetBinding(portNumber, boundCertificate);
                    }

                    if (isCertificatePreviouslyAddedToStore == false)
                    {
                        var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                        store.Open(OpenFlags.ReadWrite);
                        store.Remove(importingCertificate);
                        store.Close();
                    }

                    // The rethrow runs after the rollback, so the caller sees the original failure
                    // with the store and the binding restored.
                    throw;
                }
                finally
                {
                    // This runs on success and on failure, so the pending selection is cleared and
                    // Certificate then reports whatever is bound.
                    RevokeChange();
                }
            }
        }

        /// <summary>
        /// Opens the certificate window to select a certificate from certificate store.
        /// </summary>
        /// <returns>whether a certificate is selected</returns>
        public bool GetCertificateFromCertificateStore()
        {
            if (GetBoundCertificate() != null)
            {
                var message = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.Certificate_Conflict_Prompt,
                    _config.GetConsolidatedPortNumber().GetValueOrDefault());

                if (!ShowWarningPrompt(message))
                {
                    return false;
                }
            }

            X509Store certificateStore;
            certificateStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            // OpenExistingOnly opens the store without creating it.
            certificateStore.Open(OpenFlags.OpenExistingOnly);

            // Only certificates valid at the current UTC time are listed. With validOnly set to
            // false, untrusted certificates are still offered and are checked later by
            // ValidateCertificate.
            var certificates = certificateStore.Certificates.Find(
                X509FindType.FindByTimeValid,
                DateTime.UtcNow,
                false);

            // filter out certificates without private key
            var certificatesWithKey = new X509Certificate2Collection();
            // A certificate without a private key cannot serve the secure connection, so it is not
            // offered.
            foreach (var certificate in certificates)
            {
                if (certificate.HasPrivateKey)
                {
                    certificatesWithKey.Add(certificate);
                }
            }

            // prompt to select the certificate from the list
            X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(
                certificatesWithKey,
                Resources.CertificateSelectWindowTitle,
                Resources.CertificateSelectWindowDescription,
                X509SelectionFlag.SingleSelection,
                new WindowInteropHelper(_mainWindow).Handle);

            certificateStore.Close();

            // An empty collection means the user cancelled the selection window.
            if (scollection.Count == 0)
            {
                return false;
            }

            // SingleSelection allows at most one result, so the first item is the choice.
            X509Certificate2 importedCertificate = scollection[0];

            // The selection is recorded only if validation passes or the user accepts the
            // warnings.
            if (ValidateCertificateForImport(importedCertificate))
            {
                _currentCertificate = importedCertificate;
                _isCertificateFromStore = true;
                _importCertificatePath = string.Empty;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cancels the import.
        /// </summary>
        public void RevokeChange()
        {
            // This resets the state to "no pending import", so HasImportCertificate becomes false.
            _currentCertificate = GetBoundCertificate();
            _isCertificateFromStore = false;
            _importCertificatePath = string.Empty;
        }

        /// <summary>
        /// Determines whether this instance has an imported certificate.
        /// </summary>
        /// <returns>whether certificate is in change.</returns>
        public bool HasChangedCertificate()
        {
            // This is true only while an import is pending and the selection differs from what is
            // bound.
            return HasImportCertificate() && !Certificate.Equals(GetBoundCertificate());
        }

        /// <summary>
        /// Gets the formatted errors.
        /// </summary>
        /// <param name="exceptions">The exceptions.</param>
        /// <returns>formatted errors</returns>
        public string GetFormattedCertificateErrors(IReadOnlyCollection<Exception> exceptions)
        {
            if (exceptions.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var message = new StringBuilder();

            // Anything that is not a WarningException counts as an error. Errors are listed before
            // warnings, each under its own caption.
            var errors = exceptions.Where(e => !(e is WarningException)).ToList();
            var warnings = exceptions.Where(e => e is WarningException).ToList();
            if (errors.Count > 0)
            {
                message.AppendLine(Environment.NewLine + Resources.Errors_Caption);
                errors.ForEach(e =>
                {
                    message.AppendLine(Environment.NewLine + this.FormatException(e));
                });
            }

            if (warnings.Count > 0)
            {
                message.AppendLine(Environment.NewLine + Resources.Warnings_Caption);
                warnings.ForEach(e =>
                {
                    message.AppendLine(Environment.NewLine + this.FormatException(e));
                });
            }

            return message.ToString();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the certificate from file.
        /// </summary>
        /// <param name="certificateFilePath">certificate file path</param>
        /// <param name="password">The password.</param>
        /// <returns>whether the certificate could be set from the provided file</returns>
        /// <exception cref="System.ArgumentException">certificateFile</exception>
        private bool SetCertificateFromFile(string certificateFilePath, string password)
        {
            if (string.IsNullOrEmpty(certificateFilePath))
            {
                throw new ArgumentException(certificateFilePath);
            }

            X509Certificate2 certificate = null;

            // MachineKeySet keeps the private key in the machine key store rather than the current
            // user's. PersistKeySet keeps that key after this object is released, so a
            // machine-level binding can still use it.
            certificate = new X509Certificate2(
                certificateFilePath,
                password,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);

            if (!ValidateCertificateForImport(certificate))
            {
                return false;
            }

            _currentCertificate = certificate;
            _importCertificatePath = certificateFilePath;
            _isCertificateFromStore = false;
            return true;
        }

        /// <summary>
        /// Shows the warning prompt.
        /// </summary>
        /// <param name="message">message to display.</param>
        /// <returns>whether to proceed</returns>
        private bool ShowWarningPrompt(string message)
        {
            // The default button is No, so pressing Enter does not confirm a risky change.
            return MessageBox.Show(
                    _mainWindow,
                    message,
                    Resources.Warning,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Gets the bound certificate that is already applied to this system.
        /// </summary>
        /// <returns>bound certificate or null if not found</returns>
        private X509Certificate2 GetBoundCertificate()
        {
            X509Certificate2 boundCertificate = null;

            // A missing port is treated as 0, and no lookup is made, so the result is null.
            var portNumber = _config.GetConsolidatedPortNumber() ?? 0;
            if (portNumber != 0)
            {
                using (var manager = new X509CertificateBindingManager())
                {
                    boundCertificate = manager.GetBinding(portNumber);
                }
            }

            return boundCertificate;
        }

        /// <summary>
        /// Determines whether this instance has an import certificate.
        /// </summary>
        /// <returns>whether this instance has an import certificate</returns>
        private bool HasImportCertificate()
        {
            // An import is pending when the certificate was picked from the store or a file path
            // is recorded. RevokeChange clears both.
            return _isCertificateFromStore || (string.IsNullOrEmpty(_importCertificatePath) == false);
        }

        /// <summary>
        /// Validates the certificate for import.
        /// </summary>
        /// <param name="certificate">certificate to validate</param>
        /// <returns>true if certificate has no errors or user confirms to proceed.</returns>
        private bool ValidateCertificateForImport(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            var errors = this.ValidateCertificate(certificate).ToList();
            if (errors.Count == 0)
            {
                return true;
            }

            string formattedMessage = this.GetFormattedCertificateErrors(errors);

            // A single non-warning error blocks the import with no way to override it. If every
            // entry is a warning, the user decides.
            if (errors.Sum(e => (e is WarningException) ? 0 : 1) > 0)
            {
                MessageBox.Show(
                    _mainWindow,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Certificate_Import_Errors_Message,
                        formattedMessage),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }

            // if all the exceptions are warning type.
            return this.ShowWarningPrompt(
                string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.Certificate_Import_Warnings_Message,
                    formattedMessage));
        }

        /// <summary>
        /// Formats the exception.
        /// </summary>
        /// <param name="e">raised exception</param>
        /// <returns>string that describes the exception</returns>
        private string FormatException(Exception e)
        {
            var message = string.Empty;

            if (string.IsNullOrEmpty(e.Message) == false)
            {
                message = e.Message.Trim();
            }

            if (e.InnerException != null)
            {
                // Inner exceptions are added recursively, one per line, so the whole chain of
                // causes is shown.
                message = (message + Environment.NewLine + this.FormatException(e.InnerException)).Trim();
            }

            return message;
        }

        #endregion
    }
}
