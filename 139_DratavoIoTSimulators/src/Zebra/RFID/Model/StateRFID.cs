namespace Dratavo.IoT.Simulators.Zebra.RFID.Model
{
    /// <summary>
    /// Adds nothing to State; gives RFID devices their own state type.
    /// </summary>
    public class StateRFID : State
    {
    }
}
