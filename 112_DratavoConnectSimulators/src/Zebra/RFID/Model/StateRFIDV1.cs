/*
 * Declares StateRFIDV1, an empty subclass that inherits everything from State.
 */
namespace Dratavo.Connect.Simulators.Zebra.RFID.Model
{
    public class StateRFIDV1 : State
    {
    }
}
