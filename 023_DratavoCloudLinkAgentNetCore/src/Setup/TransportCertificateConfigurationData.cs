namespace Dratavo.CloudLinkAgent.NetCore.Setup
{
    /// <summary>
    /// A transport certificate handed to the configurator apart from the JSON: Base64 PFX with its
    /// password.
    /// </summary>
    public sealed class TransportCertificateConfigurationData
    {
        public string PrivateCertificateBase64 { get; set; }
        public string PublicCertificateBase64 { get; set; }
        public string Password { get; set; }
    }
}
