/*
 * A broker collection that adds name-to-id lookups (int and nullable int), fetching a broker by
 * integer id, and turning a data record into a broker.
 */
using System.Data;
using Dratavo.NetStandard.Abstractions.Entities;

namespace Dratavo.TelnoNex.Persistence.Abstractions
{
    public interface ICloudLinkBrokerCollection : IEntityCollection<CloudLinkBroker>
    {
        int GetIdByName(string name);

        int? FindIdByName(string name);

        CloudLinkBroker GetBroker(int id);

        CloudLinkBroker RecordToBroker(IDataRecord record);
    }
}
