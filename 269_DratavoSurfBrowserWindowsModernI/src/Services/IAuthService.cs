using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// OAuth sign-in against the identity provider named in the payload.
    /// </summary>
    internal interface IAuthService
    {
        Task<DeviceUserPerson> GetLoginDetails(string consumeCode = null);

        Task<AccessAndRefreshTokens> GetTokensAsync(string consumeCode = null);

        Task<DeviceUserPerson> GetUserInfo(string accessToken);
    }
}
