/*
 * Holds an optional component identifier and an optional product version.
 */
namespace Dratavo.Connect.Common;

public class BossInstanceInfo
{
    public string? ComponentId { get; set; }

    public ProductVersion? ProductVersion { get; set; }
}
