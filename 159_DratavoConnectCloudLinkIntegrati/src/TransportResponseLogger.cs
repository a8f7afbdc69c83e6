/*
 * Receives each transport response through ITransportCallback, as CloudLinkConnectionFactory
 * registers it with GrpcTransportServiceFactory, and logs its type, node and delivery result, plus
 * the remote exception when there is one.
 */
using Serilog;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Logger;

namespace Dratavo.Connect.CloudLinkIntegration;

internal class TransportResponseLogger : ITransportCallback
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public void OnTransportResponse<TResponse>(TransportResponse<TResponse> transportResponse)
    {
        // Attributes must be non-null and contain NodeId and DeliveryResult, or the indexer
        // throws.
        Log.Debug("Received response {Name} from CLA nodeId={TransportResponseAttribute} DeliveryResult={Attribute}",
            typeof(TResponse).Name, transportResponse.Attributes["NodeId"], transportResponse.Attributes["DeliveryResult"]);

        if (transportResponse.Exception != null)
        {
            Log.Error(transportResponse.Exception,
                "Received exception from CLA Broker with CLA nodeId={TransportResponseAttribute}", transportResponse.Attributes["NodeId"]);
        }
    }
}
