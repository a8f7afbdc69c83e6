namespace Dratavo.HelpDesk.Utility.Admin.Framework.Certificates
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// TLS certificate provider used to manage any changes.
    /// </summary>
    public interface ICertificateProvider
    {
        #region Public Properties

        /// <summary>
        /// Gets the current certificate (the selected one, or the bound one when none is selected).
        /// </summary>
        X509Certificate2 Certificate { get; }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Validates the certificate.
        /// </summary>
        /// <param name="certificate">certificate to validate</param>
        /// <returns>List of errors</returns>
        /// <exception cref="System.ArgumentNullException">certificate</exception>
        IReadOnlyCollection<Exception> ValidateCertificate(X509Certificate2 certificate);

        /// <summary>
        /// Determines whether this instance is able to change certificate.
        /// </summary>
        /// <returns>whether FQDN belongs to this machine and HDU port does not clash with MC port.</returns>
        bool IsAbleToChangeCertificate();

        /// <summary>
        /// Determines whether the selected certificate differs from the bound one.
        /// </summary>
        /// <returns>whether the selected certificate conflicts with the bound certificate</returns>
        bool IsConflictCertificate();

        /// <summary>
        /// Binds the certificate.
        /// </summary>
        /// <returns>true when success</returns>
        /// <exception cref="System.InvalidOperationException">no certificate has been selected</exception>
        bool BindCertificate();

        /// <summary>
        /// Opens the certificate window to select a certificate file.
        /// </summary>
        /// <returns>whether the certificate file is selected</returns>
        bool GetCertificateFile();

        /// <summary>
        /// Opens the certificate window to select a certificate from certificate store.
        /// </summary>
        /// <returns>whether a certificate is selected</returns>
        bool GetCertificateFromCertificateStore();

        /// <summary>
        /// Cancels the import.
        /// </summary>
        void RevokeChange();

        /// <summary>
        /// Determines whether this instance has an imported certificate.
        /// </summary>
        /// <returns>whether this instance has changed the certificate</returns>
        bool HasChangedCertificate();

        /// <summary>
        /// Gets the formatted errors.
        /// </summary>
        /// <param name="exceptions">The exceptions.</param>
        /// <returns>formatted errors</returns>
        string GetFormattedCertificateErrors(IReadOnlyCollection<Exception> exceptions);
        #endregion
    }
}
