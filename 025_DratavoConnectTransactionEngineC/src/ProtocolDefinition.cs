using System.Text.Json.Serialization;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// This class is used to transfer protocol definition.
/// </summary>
public class ProtocolDefinition
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProtocolDefinition"/> class.
    /// </summary>
    /// <param name="domain">The domain.</param>
    /// <param name="protocolProfile">The protocol profile.</param>
    /// <param name="deviceProfiles">The device profiles.</param>
    [JsonConstructorAttribute]
    public ProtocolDefinition(Domain domain, ProfileRepresentation protocolProfile, List<ProfileRepresentation> deviceProfiles)
    {
        // System.Text.Json uses this constructor, and the parameters bind to properties by name.
        Domain = domain;
        ProtocolProfile = protocolProfile;
        // The list is copied item by item, because List<ProfileRepresentation> cannot be assigned
        // to List<IProfileRepresentation>. This also means later changes to the caller's list do
        // not reach DeviceProfiles. deviceProfiles must not be null.
        DeviceProfiles = new();
        deviceProfiles.ForEach(x => DeviceProfiles.Add(x));
    }

    /// <summary>
    /// Leaves DeviceProfiles, Domain and ProtocolProfile null until they are set. The other
    /// constructor never sets Id or Name.
    /// </summary>
    public ProtocolDefinition()
    { }

    /// <summary>
    /// Enriched protocol definition identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public string Id { get; set; }

    /// <summary>
    /// Protocol name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name { get; set; }

    /// <summary>
    /// The parsed domain.
    /// </summary>
    /// <value>
    /// The domain.
    /// </value>
    public IDomain Domain { get; set; }

    /// <summary>
    /// Gets or sets the protocol profile.
    /// </summary>
    /// <value>
    /// The protocol profile.
    /// </value>
    public IProfileRepresentation ProtocolProfile { get; set; }

    /// <summary>
    /// Gets or sets the device profiles.
    /// </summary>
    /// <value>
    /// The device profiles.
    /// </value>
    public List<IProfileRepresentation> DeviceProfiles { get; set; }
}
