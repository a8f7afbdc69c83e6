/*
 * States the machine can be in; Ready is the constructor's default.
 */
namespace Dratavo.IoT.Protocols.Stacks.Base
{
    public enum State
    {
        Ready = 0,
        Exit = 1,
        DownloadFirmware = 2,
        ApplyFirmware = 3,
        WaitFirmwareEvent = 4,
    }
}
