/*
 * Carries one string device id and has no data contract attributes.
 */
namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    public class SabhaDeviceConfigurationRequest
    {
        public string DeviceId { get; set; }
    }
}
