using System.Collections.Generic;

using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;

namespace Dratavo.Connect.ManagementServer.Protocols;

/// <summary>
/// Describes one protocol loaded from its definition files.
/// </summary>
public interface IProtocolDefinition
{
    /// <summary>
    /// The identifier by which this definition is looked up.
    /// </summary>
    string Id { get; }

    /// <summary>
    /// The display name of the protocol.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// The domain the protocol belongs to.
    /// </summary>
    IDomain Domain { get; }

    /// <summary>
    /// Null when the protocol has no profile of its own.
    /// </summary>
    IProfileRepresentation? ProtocolProfile { get; }

    /// <summary>
    /// Gets the protocol instance of this definition.
    /// </summary>
    /// <remarks>
    /// Exposed for legacy reasons and might be removed/replaced in the future.
    /// </remarks>
    Protocol Protocol { get; }

    /// <summary>
    /// Gets the profiles required for device protocols.
    /// </summary>
    /// <remarks>
    /// Should contain only device profiles, i.e. no vintage mode profiles with an ID starting with "_".
    /// </remarks>
    IEnumerable<IProfileRepresentation> DeviceProfiles { get; }
}
