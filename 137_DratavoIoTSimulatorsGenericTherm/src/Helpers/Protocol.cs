/*
 * Protocols a sender or device uses. ToString yields these lower-case member names.
 */
namespace Dratavo.IoT.Simulators.GenericThermal.Helpers;

public enum Protocol
{
    bt,
    sato,
    generic,
    epson
}
