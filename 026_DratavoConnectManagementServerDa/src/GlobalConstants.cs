namespace Dratavo.Connect.ManagementServer
{
    /// <summary>
    /// Constants shared by the management server and its data structures (declared nowhere else;
    /// written from its callers). Stored property ids read "{StoredPropertyPrefix}#{device type id}_{name}{time}",
    /// and those of device group stored properties "{StoredPropertyPrefix}#{StoredPropertyDeviceGroupIdentifier}_...".
    /// </summary>
    public static class GlobalConstants
    {
        /// <summary>
        /// Example: device type 12 and name "fw" give "storedproperty#12_fw", with the time part
        /// following.
        /// </summary>
        public const string StoredPropertyPrefix = "storedproperty";

        /// <summary>
        /// Takes the place of the device type id, giving "storedproperty#devicegroup_...".
        /// </summary>
        public const string StoredPropertyDeviceGroupIdentifier = "devicegroup";

        public const string CertificateCategoryId = "certificateCategoryId";
        public const string CertificateCategoryIdName = "Certificate Category";
        public const string CertificateTemplateId = "certificateTemplateId";
        public const string CertificateTemplateIdName = "Certificate Template";
        /// <summary>
        /// An array cannot be const, so this is static readonly. Any code can still replace its
        /// elements, and every reader would then see the change.
        /// </summary>
        public static readonly string[] DefaultIpAddressList = new[] { "0.0.0.0", "127.0.0.1" };
        public const string DeployCertificateAction = "Global_DeployCertificate";
        public const string DeployFilestoreRootCertificateAction = "Global_DeployFilestoreRootCertificate";
        public const string GenerateAndDeployCertificateAction = "Global_GenerateAndDeployCertificate";
        public const string GenerateCertificateAction = "Global_GenerateCertificate";
        public const string LicenseThresholdEmailBodyString = "LicenseThresholdEmailBody";
        public const string LicenseThresholdEmailSubjectString = "LicenseThresholdEmailSubject";
        public const string LicenseThresholdSlackBodyString = "LicenseThresholdSlackBody";
        public const string LicenseThresholdSlackSubjectString = "LicenseThresholdSlackSubject";
        public const string LicenseThresholdSmsString = "LicenseThresholdSms";
        public const int MaxSmsLimit = 1000;
        public const string PhoneNumbersKey = "Recipients' Phone Numbers";
        public const string PushDratavoConnectRootCertificateAction = "Global_PushDratavoConnectRootCertificate";
        public const string PushFileStoreRootCertificateAction = "Global_PushFilestoreRootCertificate";
        public const string UserPreferenceMeasurementUnit = "measurementUnit";
    }
}
