using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
///     Data transfer object for stored property profile update
/// </summary>
public class StoredPropertyProfileUpdateDto
{
    /// <summary>
    ///     Gets or sets the profile property
    /// </summary>
    public required ProfileProperty Property { get; set; }

    /// <summary>
    ///     Gets or sets the action
    /// </summary>
    public required Action Action { get; set; }
}
