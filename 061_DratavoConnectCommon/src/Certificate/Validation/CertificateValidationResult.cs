using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Common.Certificate.Validation
{
    /// <summary>
    /// Result of a certificate validation.
    /// </summary>
    public class CertificateValidationResult
    {

        /// <summary>
        /// This flag is used to indicate if there is any error in certificate validation
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Specify error for user facing purpose
        /// </summary>
        public CertificateValidationError Error { get; set; }

        /// <summary>
        /// Certificate object imported if success.
        /// </summary>
        public X509Certificate2 X509Certificate2 { get; set; }

        /// <summary>
        /// A warning the user may accept (a weak key); None when there is nothing to report.
        /// </summary>
        public CertificateValidationWarning Warning { get; set; }

        /// <summary>
        /// The certificate's key length in bits (null when unknown) and the length Connect expects.
        /// </summary>
        public int? KeyLength { get; set; }

        public int ExpectedKeyLength { get; set; }

        /// <summary>
        /// Error keeps its default value of NoError on success. The certificate may be null when
        /// none was supplied.
        /// </summary>
        public static CertificateValidationResult Success(X509Certificate2 X509Certificate2 = null)
        {
            return new CertificateValidationResult
            {
                IsSuccess = true,
                X509Certificate2 = X509Certificate2
            };
        }

        public static CertificateValidationResult Success(X509Certificate2 X509Certificate2, CertificateValidationWarning warning, int? keyLength, int expectedKeyLength)
        {
            var result = Success(X509Certificate2);
            result.Warning = warning;
            result.KeyLength = keyLength;
            result.ExpectedKeyLength = expectedKeyLength;
            return result;
        }

        /// <summary>
        /// A failure created with no argument reports NoError, so read IsSuccess rather than Error
        /// to decide the outcome.
        /// </summary>
        public static CertificateValidationResult Failure(CertificateValidationError error = CertificateValidationError.NoError)
        {
            return new CertificateValidationResult
            {
                IsSuccess = false,
                Error = error
            };
        }
    }
}
