/*
 * Base and derived request types for SAML metadata exchange. The base accepts either a metadata
 * URI, which must be non-empty and parse as absolute, or a non-null RelyingPartyMetadata object,
 * and records in MetadataTypes which of the two was given. The derived request adds a role
 * management type that both of its constructors preset to MANAGEANDASSIGNBYIDP.
 */
using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    public class SamlMetadataExchangeBaseRequest
    {
        public SamlMetadataExchangeBaseRequest(string metadataUri)
        {
            if (string.IsNullOrEmpty(metadataUri))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(metadataUri)));
            }


            if (!Uri.TryCreate(metadataUri, UriKind.Absolute, out _))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.UrlNotWellFormatted, metadataUri));
            }

            this.MetadataUri = metadataUri;
            this.MetadataTypes = MetadataTypes.URI;
        }


        public SamlMetadataExchangeBaseRequest(RelyingPartyMetadata relyingPartyMetadata)
        {
            this.RelyingPartyMetadata = relyingPartyMetadata ?? throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(relyingPartyMetadata)));
            this.MetadataTypes = MetadataTypes.OBJECT;
        }

        /// <summary>
        /// Each constructor sets only one of MetadataUri and RelyingPartyMetadata; the other stays
        /// null.
        /// </summary>
        public string MetadataUri { get; private set; }
        public MetadataTypes MetadataTypes { get; private set; }
        public RelyingPartyMetadata RelyingPartyMetadata { get; private set; }
    }

    public class SamlMetadataExchangeRequest : SamlMetadataExchangeBaseRequest
    {
        

        public SamlMetadataExchangeRequest(string metadataUri) : base(metadataUri)
        {
            this.RoleManagedType = RoleManagedTypeLkUp.MANAGEANDASSIGNBYIDP;
        }

        public SamlMetadataExchangeRequest(RelyingPartyMetadata relyingPartyMetadata) : base(relyingPartyMetadata)
        {
            this.RoleManagedType = RoleManagedTypeLkUp.MANAGEANDASSIGNBYIDP;
        }

        public RoleManagedTypeLkUp RoleManagedType { get; set; }
    }
}
