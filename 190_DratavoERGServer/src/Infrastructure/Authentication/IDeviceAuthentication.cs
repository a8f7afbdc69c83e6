using Dratavo.ERG.Server;

namespace Dratavo.ERG.Infrastructure.Authentication
{
    /// <summary>
    /// Asks the device management server whether a device may use the proxy.
    /// </summary>
    public interface IDeviceAuthentication
    {
        void VerifyDevice(string token, authCallBack callback);
    }
}
