/*
 * Operation status that starts as "EquipmentOff", with both fan requests false.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class OperationStatus
    {
        public OperationStatus()
        {
            Mode = "EquipmentOff";
        }

        public string Mode { get; set; }
        public bool FanRequest { get; set; }
        public bool CirculationFanRequest { get; set; }
    }
}
