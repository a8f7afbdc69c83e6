/*
 * Byte codes 0 to 7 naming a device's kind, from camera to LED box.
 */
namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Sunapi.Models;

public enum SunapiModelType : byte
{
    Camera = 0,
    Encoder = 1,
    Decoder = 2,
    Recorder = 3,
    IOBox = 4,
    NetworkSpeaker = 5,
    NetworkMic = 6,
    LEDBox = 7
}
