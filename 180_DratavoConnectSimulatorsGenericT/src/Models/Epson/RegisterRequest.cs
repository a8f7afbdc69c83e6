/*
 * Registration request wrapping one AgentRegistration of plain string fields. None of them has a
 * JsonPropertyName, so their JSON names are the C# names as shaped by whatever naming policy the
 * serializer options set.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Models.Epson
{
    public class RegisterRequest
    { 
        public AgentRegistration AgentRegistration { get; set; }
    }

    public class AgentRegistration
    {
        public string PICAgentID { get; set; }
        public string ExtendedModelID { get; set; }
        public string DeviceID { get; set; }
        public string SerialNumber { get; set; }
        public string FriendlyName { get; set; }
        public string DeviceModel { get; set; }
        public string MACAddress { get; set; }
        public string PICAgentURL { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }
}
