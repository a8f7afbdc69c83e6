/*
 * Request naming one device's compliance mapping to delete, plus a session key.
 */
namespace Dratavo.Identity.Resources.Model.Comm
{
    public class DeviceDeleteRequest
    {
        public string SessionKey { get; set; }
        public string DeviceId { get; set; }
    }
}
