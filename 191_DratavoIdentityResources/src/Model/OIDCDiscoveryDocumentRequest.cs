/*
 * Discovery address plus an IdentityModel DiscoveryPolicy, which starts as a new default policy.
 */
using IdentityModel.Client;

namespace Dratavo.Identity.Resources.Model
{
    public class OIDCDiscoveryDocumentRequest
    {
        public string Address { get; set; }
        public DiscoveryPolicy Policy { get; set; } = new DiscoveryPolicy();
    }
}
