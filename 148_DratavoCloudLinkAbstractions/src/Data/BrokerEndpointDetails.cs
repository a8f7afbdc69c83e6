using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represents Broker EndPoint Details on a DRATAVO CloudLink Node.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class BrokerEndpointDetails
    {
        /// <summary>
        /// Gets broker URI
        /// </summary>
        public Uri BrokerUri { get; private set; }

        /// <summary>
        /// Initializes an instance of the DRATAVO CloudLink <see cref="BrokerEndpointDetails"/> class.
        /// </summary>
        /// <param name="brokerUri">The broker endpoint uri.</param>
        public BrokerEndpointDetails(Uri brokerUri)
        {
            // Null is rejected so that BrokerUri is never null once the object is constructed.
            if (brokerUri == null)
            {
                throw new ArgumentNullException(nameof(brokerUri));
            }

            // The private setter keeps this value fixed after construction.
            BrokerUri = brokerUri;
        }
    }
}
