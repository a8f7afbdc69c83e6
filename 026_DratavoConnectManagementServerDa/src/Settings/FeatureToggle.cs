/*
 * Holds a named on/off flag as an IDatabaseEntity with an integer Id.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

public class FeatureToggle : IDatabaseEntity
{
    public int Id { get; set; }

    public string ToggleName { get; set; }

    public bool IsEnabled { get; set; }
}
