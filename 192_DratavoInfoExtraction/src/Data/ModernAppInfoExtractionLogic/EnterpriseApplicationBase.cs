using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Dratavo.InfoExtraction.Data.DratavoTools;
using Dratavo.Utilities.Zip;

namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    /// <summary>
    ///     Base enterprise application class
    /// </summary>
    internal abstract class EnterpriseApplicationBase : IEnterpriseApplication
    {
        /// <summary>
        ///     Symantec issuer
        /// </summary>
        private const string SymantecIssuer =
            "CN=Symantec Enterprise Mobile Root for Microsoft, O=Symantec Corporation, C=US";

        /// <summary>
        ///     Microsoft issuer
        /// </summary>
        private const string MicrosoftIssuer = "CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US";

        /// <summary>
        ///     Gets or sets full application stream
        /// </summary>
        public Stream ApplicationStream { get; set; }

        /// <summary>
        /// Gets application info
        /// </summary>
        public abstract EnterpriseApplicationInfo ApplicationInfo { get; }

        /// <summary>
        /// Validates application
        /// </summary>
        /// <param name="validationCertificates">Validation certificates</param>
        /// <returns>True if validation against the given validation certificates succedes, else false</returns>
        public abstract bool ValidateApplication(IEnumerable<X509Certificate2> validationCertificates);

        /// <summary>
        /// Validates Symantec signed application
        /// </summary>
        /// <returns>True if application is validated by Symantec, else false</returns>
        public abstract bool ValidateApplicationSymantecSigned();

        /// <summary>
        /// Validates Microsoft signed application
        /// </summary>
        /// <returns>True if application is validated by Microsoft, else false</returns>
        public abstract bool ValidateApplicationMicrosoftSigned();

        /// <summary>
        ///     Checks extension of the given file
        /// </summary>
        /// <param name="file">File to check</param>
        /// <param name="validExtensions">Valid extensions</param>
        /// <returns>True if file has valid extension, else false</returns>
        protected static bool CheckExtension(string file, params string[] validExtensions)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            // The extension is the text after the last dot; a name without a dot compares as a
            // whole, e.g. "setup".
            var extension = file.Split('.').LastOrDefault();

            // Dots are stripped from the allowed list, so ".xap" and "xap" both match "App.XAP",
            // in any letter case.
            var result = validExtensions.Any(e => e.Replace(".", string.Empty).Equals(extension, StringComparison.OrdinalIgnoreCase));

            return result;
        }

        /// <summary>
        /// Validates certificates issuer name
        /// </summary>
        /// <param name="fileCertificates">Certificates to check</param>
        /// <returns>True if issuer name is valid</returns>
        protected static bool ValidateSymantecIssuer(IList<X509Certificate2> fileCertificates)
        {
            if (fileCertificates == null || !fileCertificates.Any())
            {
                return false;
            }

            // Compares the full issuer distinguished name, ignoring case; one matching certificate
            // is enough.
            return fileCertificates.Any(
                    cert => cert.Issuer.Equals(SymantecIssuer, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Validates certificates subject name
        /// </summary>
        /// <param name="fileCertificates">Certificates to check</param>
        /// <returns>True if subject name is valid</returns>
        protected static bool ValidateMicrosoftIssuer(IList<X509Certificate2> fileCertificates)
        {
            if (fileCertificates == null || !fileCertificates.Any())
            {
                return false;
            }

            // Compares the Subject, not the Issuer, against the Microsoft name; one match is
            // enough.
            return fileCertificates.Any(
                    cert => cert.Subject.Equals(MicrosoftIssuer, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Validates certificates
        /// </summary>
        /// <param name="fileCertificates">Certificates to validate</param>
        /// <param name="validationCertificates">Validation certificates</param>
        /// <returns>True if all of the validation certificates are in file certificates</returns>
        protected static bool ValidateCertificates(
            IEnumerable<X509Certificate2> fileCertificates,
            IEnumerable<X509Certificate2> validationCertificates)
        {
            // No validation list means there is nothing to require, so the check passes.
            if (validationCertificates == null)
            {
                return true;
            }

            if (fileCertificates == null)
            {
                return false;
            }

            IList<X509Certificate2> configCertificates = validationCertificates as IList<X509Certificate2>
                                                         ?? validationCertificates.ToList();

            var listValidationCertificates = configCertificates.ToList();

            // An empty validation list also passes; only a non-empty list can fail.
            if (!listValidationCertificates.Any())
            {
                return true;
            }

            var listFileCertificates = fileCertificates.ToList();

            // With certificates required but none found in the file, the check fails.
            if (!listFileCertificates.Any())
            {
                return false;
            }
            
            // Passes only when every validation certificate is among the file certificates; extra
            // file certificates are allowed. Except uses X509Certificate equality, which compares
            // issuer and serial number rather than object identity.
            var validationResult = !configCertificates.Except(listFileCertificates).Any();

            return validationResult;
        }

        /// <summary>
        ///     Run full validation on the given executables
        /// </summary>
        /// <param name="executables">The executables.</param>
        /// <param name="validationCertificates">Validation certificates</param>
        /// <returns>True if validation passes, else false</returns>
        protected bool ValidateExecutables(IEnumerable<string> executables, IEnumerable<X509Certificate2> validationCertificates)
        {

            // Stays false unless at least one executable is checked, so a null or empty list
            // fails.
            var validated = false;

            if (executables != null)
            {
                foreach (var executable in executables)
                {
                    // Each executable is extracted from the package stream; the first one that is
                    // missing, has no certificates or does not match fails the whole package.
                    using (var stream = ZipArchiveHelper.ExtractFileFromZip(ApplicationStream, executable, false))
                    {



                        if (stream == null)
                        {
                            return false;
                        }



                        var certificates = SipUtils.SipValidateAndGetCertificates(stream, string.Empty);



                        // A null certificate result counts as a failed check for the whole
                        // package.
                        if (certificates == null)
                        {
                            return false;
                        }



                        var isValid = ValidateCertificates(certificates, validationCertificates);



                        if (!isValid)
                        {
                            return false;
                        }

                        // Set only after this executable has passed every step above.
                        validated = true;
                    }
                }
            }



            return validated;
        }
    }
}
