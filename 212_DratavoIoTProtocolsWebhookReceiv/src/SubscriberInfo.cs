/*
 * Holds an immutable pairing of an adapter instance id and an access token, refusing null or empty
 * values so every instance has both set.
 */
using System;
using System.Reflection;

using log4net;

namespace Dratavo.IoT.Protocols.Webhook.Receiver.Services
{
    public class SubscriberInfo
    {
        /// <summary>
        /// Logger keyed to this class, so validation failures are logged here before the exception
        /// is thrown.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SubscriberInfo(string protocolAdapterInstanceId, string accessToken)
        {
            // Empty strings fail like null; the id is checked first, so when both are missing only
            // its error is reported.
            if (string.IsNullOrEmpty(protocolAdapterInstanceId))
            {
                var error = $"value of {nameof(protocolAdapterInstanceId)} can't be null or empty";
                Log.Error(error);
                throw new ArgumentNullException(error);
            }

            if (string.IsNullOrEmpty(accessToken))
            {
                var error = $"value of {nameof(accessToken)} can't be null or empty";
                Log.Error(error);
                throw new ArgumentNullException(error);
            }

            AccessToken = accessToken;
            ProtocolAdapterInstanceId = protocolAdapterInstanceId;
        }

        public string ProtocolAdapterInstanceId { get; }

        public string AccessToken { get; }
    }
}
