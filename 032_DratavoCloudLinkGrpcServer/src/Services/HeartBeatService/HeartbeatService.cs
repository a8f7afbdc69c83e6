/*
 * Answers a liveness ping with a new empty response, reading nothing from the request and keeping
 * no state between calls.
 */
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Heartbeat;

namespace Dratavo.CloudLink.GrpcServer.Services.HeartBeatService
{
    /// <summary>
    /// Implements the <see cref="IHeartbeatService"/>.
    /// </summary>
    public class HeartbeatService : IHeartbeatService
    {
        /// <inheritdoc />
        public VoidResponse Ping(VoidRequest request)
        {
            return new VoidResponse();
        }
    }
}
