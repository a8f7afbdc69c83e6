namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    /// <summary>
    /// Flag and disposition values passed to or compared against AD CS request calls. Several share
    /// a value (InBase64, UiPickConfig, OutBase64 and FullResponse are all 0x1), so each is only
    /// meaningful in the argument position it was named for.
    /// </summary>
    public class AdcsConstants
    {
        /// <summary>
        /// Specifies the default configuration mode.
        /// </summary>
        public const int DefaultConfig = 0;

        /// <summary>
        /// Specifies the user interface configuration selection mode.
        /// </summary>
        public const int UiPickConfig = 0x1;

        /// <summary>
        /// Specifies Base64 encoding for input.
        /// </summary>
        public const int InBase64 = 0x1;

        /// <summary>
        /// Specifies binary encoding for input.
        /// </summary>
        public const int InBinary = 0x2;

        /// <summary>
        /// Specifies any input format is acceptable.
        /// </summary>
        public const int InFormatAny = 0;

        /// <summary>
        /// Specifies PKCS#10 encoding for input.
        /// </summary>
        public const int InPkcs10 = 0x100;

        /// <summary>
        /// Specifies that the certificate request has been issued.
        /// </summary>
        public const int DispIssued = 0x3;

        /// <summary>
        /// Specifies that the certificate request has been denied.
        /// </summary>
        public const int DispDenied = 0x2;

        /// <summary>
        /// Specifies that the certificate request is pending approval.
        /// </summary>
        public const int DispUnderSubmission = 0x5;

        /// <summary>
        /// Specifies Base64 encoding for output.
        /// </summary>
        public const int OutBase64 = 0x1;

        /// <summary>
        /// Specifies that the full certificate chain should be returned.
        /// </summary>
        public const int OutChain = 0x100;

        /// <summary>
        /// Specifies that a full response should be returned.
        /// </summary>
        public const int FullResponse = 0x1;

        /// <summary>
        /// Specifies the property type is binary data.
        /// </summary>
        public const int PropTypeBinary = 0x3;
    }
}
