/*
 * Mouse event kinds are sequential codes 0–5, and keyboard modifier and lock states are bit flags;
 * for example, Control|Shift is 0x0005.
 */
using System;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    public enum MouseEventType
    {
        LeftDown = 0,
        LeftUp = 1,
        RightDown = 2,
        RightUp = 3,
        Move = 4,
        Wheel = 5
    }

    [Flags]
    public enum KeyboardStates
    {
        Control = 0x0001,
        Menu = 0x0002,
        Shift = 0x0004,
        CapsLock = 0x0040,
        NumLock = 0x0080
    }
}
