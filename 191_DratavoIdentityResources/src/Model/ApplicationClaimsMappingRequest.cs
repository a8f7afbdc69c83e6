using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// Maps an application claim name to the DRATAVO Identity attribute that fills it.
    /// </summary>
    public class ApplicationClaimsMappingRequest
    {
        public ApplicationClaimsMappingRequest(string claimName, SystemAttributesEnum systemAttribute)
        {
            ClaimName = claimName;
            SystemAttribute = systemAttribute;
        }

        public string ClaimName { get; private set; }

        public SystemAttributesEnum SystemAttribute { get; private set; }
    }
}
