/*
 * Contract for asynchronously starting a broadcast of a message, given a cloud link agent id.
 */
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.BroadcastHandler;

public interface IBrokerBroadcastHandler
{
    Task InitiateBroadCast(string cloudlinkAgentId, ProtoMessage protoMessage);
}
