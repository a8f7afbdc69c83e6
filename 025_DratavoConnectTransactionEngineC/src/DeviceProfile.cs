using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// This class is used to receive profiles from different protocol adapters.
/// </summary>
public class DeviceProfile
{
    /// <summary>
    /// Gets or sets the profile list.
    /// </summary>
    /// <value>
    /// The profile list.
    /// </value>
    public List<ProfileRepresentation> Profiles { get; set; } = new List<ProfileRepresentation>();

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        // Only the count is logged, never the profiles. Profiles starts as an empty list, so a new
        // instance logs #Profiles:0.
        return $"{nameof(DeviceProfile)} #{nameof(Profiles)}:{Profiles.Count}";
    }
}
