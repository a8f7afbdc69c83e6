using Dratavo.CloudLink.Abstractions.Data;
using static Dratavo.CloudLink.Messenger;

namespace Dratavo.CloudLink.Client;

/// <summary>
/// Retrieves the broker endpoint for client communications.
/// </summary>
/// <returns>The broker endpoint details.</returns>
public delegate BrokerEndpointDetails BrokerEndpointDetailsSupplier();

/// <summary>
/// Create a <see cref="MessengerClient" />
/// </summary>
/// <param name="agentIdentifier">The agentIdentifier to assign to the client.</param>
/// <returns>A new configured client.</returns>
public delegate MessengerClient MessengerClientSupplier(string agentIdentifier);
