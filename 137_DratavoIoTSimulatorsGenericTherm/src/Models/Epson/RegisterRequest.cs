/*
 * Agent registration request. It has no JsonPropertyName attributes, so its wire names come from
 * the property names and whatever serializer options the caller passes. Password and Login are
 * sent as ordinary string properties.
 */
namespace Dratavo.IoT.Simulators.GenericThermal.Models.Epson
{
    public class RegisterRequest
    {
        public AgentRegistration? AgentRegistration { get; set; }
    }

    public class AgentRegistration
    {
        public string? PICAgentID { get; set; }

        public string? ExtendedModelID { get; set; }

        public string? DeviceID { get; set; }

        public string? SerialNumber { get; set; }

        public string? FriendlyName { get; set; }

        public string? DeviceModel { get; set; }

        public string? MACAddress { get; set; }

        public string? PICAgentURL { get; set; }

        public string? Login { get; set; }

        public string? Password { get; set; }
    }
}
