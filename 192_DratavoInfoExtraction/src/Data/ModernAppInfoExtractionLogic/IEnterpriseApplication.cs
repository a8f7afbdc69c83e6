using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    /// <summary>
    /// The member order sets the underlying values, XapFile = 0 and AppxFile = 1. Reordering
    /// changes any stored or compared numbers.
    /// </summary>
    public enum EnterpriseAppFileType
    {
        /// <summary>
        /// This is the default value of the enum, so an uninitialised field reads as XapFile.
        /// </summary>
        XapFile,
        AppxFile
    };

    /// <summary>
    /// Defines interface for enterprise application
    /// </summary>
    public interface IEnterpriseApplication
    {
        /// <summary>
        /// Gets or sets asset file as binary stream
        /// </summary>
        Stream ApplicationStream { get; set; }

        /// <summary>
        /// Gets information about application, avoid unnecessary load.
        /// </summary>
        EnterpriseApplicationInfo ApplicationInfo { get; }

        /// <summary>
        /// Validates the general modern application's requirements.
        /// </summary>
        /// <param name="validationCertificates">Application distribution certificates.</param>
        /// <returns><c>true</c> if validation is passed; otherwise, <c>false</c>.</returns>
        bool ValidateApplication(IEnumerable<X509Certificate2> validationCertificates);

        /// <summary>
        /// Validates that app is signed with DRATAVO Symantec certificate.
        /// </summary>
        /// <returns><c>true</c> if validation is passed; otherwise, <c>false</c>.</returns>
        bool ValidateApplicationSymantecSigned();

        /// <summary>
        /// Validates that app is signed with DRATAVO Microsoft certificate.
        /// </summary>
        /// <returns><c>true</c> if validation is passed; otherwise, <c>false</c>.</returns>
        bool ValidateApplicationMicrosoftSigned();
    }
}
