/*
 * Metadata exchange request built from either a metadata URI or a RelyingPartyMetadata object,
 * both checked by the base class, plus role management, portal visibility and version settings.
 */
using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    public class MetadataExchangeRequest : SamlMetadataExchangeBaseRequest
    {
        public MetadataExchangeRequest(string metadataUri) : base(metadataUri)
        {
            this.RoleManagedType = RoleManagedTypeLkUp.MANAGEANDASSIGNBYIDP;
        }

        public MetadataExchangeRequest(RelyingPartyMetadata relyingPartyMetadata) : base(relyingPartyMetadata)
        {
            this.RoleManagedType = RoleManagedTypeLkUp.MANAGEANDASSIGNBYIDP;
        }

        /// <summary>
        /// Both constructors preset this to MANAGEANDASSIGNBYIDP, and callers may reassign it
        /// afterwards.
        /// </summary>
        public RoleManagedTypeLkUp RoleManagedType { get; set; }
        public bool ShowOnOnePortal { get; set; } = true;
        public string Version { get; set; }
    }
}
