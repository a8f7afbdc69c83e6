/*
 * Holds SAML metadata settings: request signing and encryption certificates as Base64 strings,
 * signature validation certificates, assertion signing and encryption flags, entity ID, validity
 * and binding URL maps. Every setter is internal, so code outside this assembly can read these
 * values but only code inside it can fill them.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class MetadataRequestContext
    {
        public string RequestSigningCertificateAsBase64String { get; internal set; }
        public string RequestEncryptionCertificateAsBase64String { get; internal set; }
        public List<string> SignatureValidationCertificatesAsBase64String { get; internal set; }
        public bool WantAssertionEncrypted { get; internal set; }
        public bool WantAssertionSigned { get; internal set; }
        public bool AuthRequestSigned { get; internal set; }
        public string EntityID { get; internal set; }
        public string MetadataValidUntil { get; internal set; }
        public Dictionary<string, string> AssertionsProtocolBindingUrls { get; internal set; }
        public Dictionary<string, string> LogoutServicesBindingUrls { get; internal set; }
        public Dictionary<string, string> SingleSignOnServicesBindingUrls { get; internal set; }
    }
}
