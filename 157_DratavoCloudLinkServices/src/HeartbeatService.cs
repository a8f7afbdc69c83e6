/*
 * Answers the heartbeat contract with a no-op Ping, so a successful call only shows that the
 * service is reachable and dispatching requests.
 */
namespace Dratavo.CloudLink.Services
{
    #region Usings

    using Dratavo.CloudLink.Contracts;
    using Dratavo.CloudLink.Abstractions.LegacyContracts;

    #endregion

    public class HeartbeatService : IHeartbeatService
    {
        #region Implementation of IHeartbeatService

        /// <summary>
        /// Ping method for service.
        /// </summary>
        public void Ping()
        {
            // Do nothing.
        }

        #endregion
    }
}
