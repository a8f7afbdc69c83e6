/*
 * Names the protocols that test routes accept as a path segment when addressing the killed
 * registry.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Helpers;

public enum Protocol
{
    bt,
    sato,
    generic,
    epson,
    WEBSOCKET
}
