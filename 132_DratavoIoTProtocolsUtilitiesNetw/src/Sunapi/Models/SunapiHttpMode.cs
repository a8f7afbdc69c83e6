/*
 * A byte-backed choice between plain HTTP (0) and HTTPS (1).
 */
namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Sunapi.Models;

public enum SunapiHttpMode : byte
{
    Http = 0,
    Https = 1
}
