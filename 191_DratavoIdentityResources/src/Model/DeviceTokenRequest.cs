/*
 * Token request that adds a device code to the inherited fields.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class DeviceTokenRequest : TokenRequest
    {
        public string DeviceCode { get; set; }
    }
}
