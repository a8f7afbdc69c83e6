/*
 * Kinds of message processing, used by OnvifApi to select a message definition.
 */
namespace Dratavo.IoT.Protocols.Stacks.Onvif.Utilities;

public enum RequestProcessingFlag
{
    Regular,
    Discover,
    SystemDateAndTime,
    SearchNewDevices,
    PullPointCreate,
    PullMessages,
    UpdateFirmware
}
