/*
 * Enumerations shared by the server: why a connection closed, request kinds, HTTP versions, log
 * modes and verbosity levels, and how a receive ended.
 */
namespace Dratavo.ERG.Server
{
    public enum CloseReason
    {
        ClosedByUser,
        Error
    }

    public enum FrameKind
    {
        GET,
        POST,
        CONNECT,
        RESPONSE,
        PUT,
        DELETE,
        DEFAULT
    }

    public enum HttpVersion
    {
        V1_1,
        V1_0
    }

    public enum LogMode
    {
        INFO = 1,
        ERROR = 2,
        DEBUG = 3
    }
    
    /// <summary>
    /// Base values are single bits, so the combined members are bitwise ORs; for example
    /// UserInfo_Error_Warning is 1|2|4 = 7.
    /// </summary>
    public enum LogVerbosity
    {
        UserInfo = 1,
        Error = 2,
        Warning = 4,
        Verbose = 8,
        UserInfo_Error = (1|2),
        UserInfo_Error_Warning = (1|2|4),
        UserInfo_Error_Warning_Verbose = (1|2|4|8)
    }

    public enum ReceiveStatus
    {
        OK,
        ClosedPrematurely,
        Timeout
    }
}
