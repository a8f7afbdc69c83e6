/*
 * Address modes; Auto is 0, the default for a non-nullable field.
 */
namespace Dratavo.Connect.Simulators.Common.GenericSim;

public enum NetworkingNetworkMode
{
    Auto,
    Static
}
