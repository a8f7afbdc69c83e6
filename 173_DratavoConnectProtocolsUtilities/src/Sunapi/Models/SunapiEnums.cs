using System;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Sunapi.Models;

//Source: https://static.ophtek.com/pdf/Manual_H264_Camera_User_20150317.pdf

[Flags]
public enum SunapiSupportedProtocol : byte
{
    SVNP = 1,
    SUNAPI1_0 = 2,
        
    /// <summary>
    /// Initial version. Required B2D API. No RTSP Control
    /// </summary>
    SUNAPI2_0 = 4,

    SUNAPI2_3_1 = 8,
    SVP = 16,
}
        
/// <summary>
/// DEF_MSG_MODE_DEFINE
/// </summary>
public enum SunapiMessageMode : byte
{
    DEF_REQ_SCAN = 0x01,
    DEF_REQ_SCAN_EXT = 0x06,
    DEF_RES_SCAN = 0x0B,
    DEF_RES_SCAN_EXT = 0x0C
}

public enum SunapiHttpMode : byte
{
    Http,
    Https
}

/// <summary>
/// Identifies the type of device that sent the RES_SCAN_EXT message.
/// Model type contains a combination of one or more enumeration values defined by SunapiModelType
/// When checking the model type while receiving RES_SCAN_EXT from a device, use bitwise AND to match the types of
/// the device that are specified.
/// </summary>
public enum SunapiModelType : byte 
{
    Camera = 0,
    Encoder = 1,
    Decoder = 2,
    Recorder = 3,
    IOBox = 4,
    NetworkSpeaker = 5,
    NetworkMic = 6,
    LEDBox = 7,
}
