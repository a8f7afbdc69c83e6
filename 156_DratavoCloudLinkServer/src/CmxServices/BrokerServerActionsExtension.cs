/*
 * Registers three ICmxService calls on a BrokerServerActions object, each typed by its request and
 * response, and returns that same object so registrations can be chained.
 */
using Dratavo.CloudLink.Abstractions.CmxServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Responses;

namespace Dratavo.CloudLink.Server.CmxServices;

public static class BrokerServerActionsExtension
{
    public static BrokerServerActions AddCmxServicesRemoteActions(this BrokerServerActions actions)
    {
        // The first lambda picks out the service method and the second calls it with the incoming
        // request.
        actions.AddAction<ICmxService, CmxInfo, AddCmxResponse>(cs => cs.AddCmx, (cs, r) => cs.AddCmx(r));
        actions.AddAction<ICmxService, CmxRequest, CmxResponse>(cs => cs.GetData, (cs, r) => cs.GetData(r));
        actions.AddAction<ICmxService, CmxRequest, CmxFloorImageResponse>(cs => cs.GetFloorImage, (cs, r) => cs.GetFloorImage(r));

        return actions;
    }
}
