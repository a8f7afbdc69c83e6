/*
 * Names the kind of processing a request needs, from regular calls through discovery, registration
 * and token steps, valued 0 to 8.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public enum RequestProcessingFlag
    {
        Regular = 0, //Default
        DiscoverDevices = 1,
        Register = 2,
        AuthorizationCode = 3,
        Token = 4,
        TokenRefresh = 5,
        SearchNewDevices = 6,
        InitializePA = 7,
        NotSupported = 8
    }
}
