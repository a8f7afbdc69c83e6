/*
 * Describes a SAML relying party's metadata and its binding endpoints. Three constructors raise
 * the requirements step by step: the first needs an entity ID and assertion binding services; the
 * second also needs a request encryption certificate, which turns on WantAssertionEncrypted; the
 * third also needs a request signing certificate, which turns on AuthRequestSigned. EntityID and
 * AssertionsBindingUrlServices have private setters, so only the constructors fix them. Callers
 * can change the other SAML options, which default to signed assertions and logout messages,
 * SHA256, AES256CBC and an unspecified NameID format. AssertionBindingServices and
 * LogoutBindingServices share the URL and binding of BindingServices.
 */
using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    public class RelyingPartyMetadata
    {
        /// <summary>
        /// Minimal form: it requires a non-empty entity ID and at least one assertion binding
        /// service, and leaves encryption and request signing off.
        /// </summary>
        public RelyingPartyMetadata(string entityId, List<AssertionBindingServices> assertionBindingServices)
        {
            if (string.IsNullOrEmpty(entityId))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(entityId)));
            }

            this.EntityID = entityId;
            // A null list throws from the coalesce before the count check runs. An empty list is
            // assigned first and then rejected, so the constructor never completes with it. Both
            // cases raise ArgumentNullException with the same message.
            this.AssertionsBindingUrlServices = assertionBindingServices ?? throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(assertionBindingServices)));
            if (assertionBindingServices.Count <= 0)
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(assertionBindingServices)));
            }
        }

        /// <summary>
        /// Also requires a non-empty request encryption certificate and sets WantAssertionEncrypted
        /// to true; AuthRequestSigned stays false.
        /// </summary>
        public RelyingPartyMetadata(string entityId, List<AssertionBindingServices> assertionBindingServices, string requestEncryptionCertificateAsBase64String)
        {
            if (string.IsNullOrEmpty(entityId))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(entityId)));
            }

            this.EntityID = entityId;
            this.AssertionsBindingUrlServices = assertionBindingServices ?? throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(assertionBindingServices)));
            if (assertionBindingServices.Count <= 0)
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(assertionBindingServices)));
            }

            if (string.IsNullOrEmpty(requestEncryptionCertificateAsBase64String))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(requestEncryptionCertificateAsBase64String)));
            }

            this.RequestEncryptionCertificateAsBase64String = requestEncryptionCertificateAsBase64String;
            this.WantAssertionEncrypted = true;
        }

        /// <summary>
        /// Requires both certificates. The signing certificate is checked first, so when both are
        /// empty the error names requestSigningCertificateAsBase64String.
        /// </summary>
        public RelyingPartyMetadata(string entityId, List<AssertionBindingServices> assertionBindingServices, string requestEncryptionCertificateAsBase64String, string requestSigningCertificateAsBase64String)
        {
            if (string.IsNullOrEmpty(entityId))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(entityId)));
            }

            this.EntityID = entityId;
            this.AssertionsBindingUrlServices = assertionBindingServices ?? throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(assertionBindingServices)));
            if (assertionBindingServices.Count <= 0)
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(assertionBindingServices)));
            }

            if (string.IsNullOrEmpty(requestSigningCertificateAsBase64String))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(requestSigningCertificateAsBase64String)));
            }

            if (string.IsNullOrEmpty(requestEncryptionCertificateAsBase64String))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(requestEncryptionCertificateAsBase64String)));
            }

            this.RequestEncryptionCertificateAsBase64String = requestEncryptionCertificateAsBase64String;
            this.RequestSigningCertificateAsBase64String = requestSigningCertificateAsBase64String;
            this.WantAssertionEncrypted = true;
            this.AuthRequestSigned = true;
        }

        public string RequestEncryptionCertificateAsBase64String { get; set; }
        public string RequestSigningCertificateAsBase64String { get; set; }
        /// <summary>
        /// Starts true under every constructor, unlike WantAssertionEncrypted, which only the
        /// certificate-taking constructors set.
        /// </summary>
        public bool WantAssertionSigned { get; set; } = true;
        /// <summary>
        /// Default to signing the RESPONSE element with SHA256 and encrypting with AES256CBC unless
        /// a caller overrides them.
        /// </summary>
        public SignElementLkup SamlResponseSignElement { get; set; } = SignElementLkup.RESPONSE;
        public SigningAlgorithmLkupEnum SamlResponseSignAlgorithm { get; set; } = SigningAlgorithmLkupEnum.SHA256;
        public EncryptionAlgorithmLkupEnum SamlResponseEncryptionAlgorithm { get; set; } = EncryptionAlgorithmLkupEnum.AES256CBC;
        public bool AuthRequestSigned { get; set; }
        public bool WantAssertionEncrypted { get; set; }
        public bool WantIdpSignCertificateInSamlResponse { get; set; } = true;
        public NameIdFormatLkup NameIdFormat { get; set; } = NameIdFormatLkup.UNSPECIFIED;
        public bool WantLogoutRequestSigned { get; set; } = true;
        public bool WantLogoutResponseSigned { get; set; } = true;
        /// <summary>
        /// Set only in the constructors, so the values checked there cannot be replaced through a
        /// setter, though the list object itself stays mutable.
        /// </summary>
        public string EntityID { get; private set; }
        public List<AssertionBindingServices> AssertionsBindingUrlServices { get; private set; }
        /// <summary>
        /// No constructor sets this, so it stays null until a caller assigns it.
        /// </summary>
        public List<LogoutBindingServices> LogoutBindingUrlServices { get; set; }
        public string RelayState { get; set; }
        public string Recipient { get; set; }

    }

    /// <summary>
    /// Base for binding endpoints: a URL and a SAML binding that defaults to Post.
    /// </summary>
    public class BindingServices
    {
        public string Url { get; set; }
        /// <summary>
        /// Gets the binding Type associated with the resource URL according to SAML standards.
        /// </summary>
        public SamlBindingTypes Binding { get; set; } = SamlBindingTypes.Post;
    }

    public class AssertionBindingServices: BindingServices
    {
        /// <summary>
        /// The subclasses add no members, so only their type tells assertion endpoints apart from
        /// logout endpoints.
        /// </summary>
        public AssertionBindingServices() : base(){ }
    }

    public class LogoutBindingServices : BindingServices
    {
        public LogoutBindingServices() : base() { }
    }
}
