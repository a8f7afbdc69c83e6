using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Signs the user in with the authorization code the login page returns.
    /// </summary>
    public interface ILoginService
    {
        /// <summary>
        /// The signed-in user, who becomes the current user of the profile database; null when
        /// the sign-in failed.
        /// </summary>
        Task<DeviceUserPerson> LoginAsync(string consumeCode);
    }
}
