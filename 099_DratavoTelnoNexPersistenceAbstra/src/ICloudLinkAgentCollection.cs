/*
 * An agent entity collection that adds single-entity lookups by agent name and by client id.
 */
using Dratavo.NetStandard.Abstractions.Entities;

namespace Dratavo.TelnoNex.Persistence.Abstractions
{
    public interface ICloudLinkAgentCollection : IEntityCollection<CloudLinkAgent>
    {
        IEntity<CloudLinkAgent> SingleOrDefaultByName(string name);

        IEntity<CloudLinkAgent> SingleOrDefaultByClientId(string clientId);
    }
}
