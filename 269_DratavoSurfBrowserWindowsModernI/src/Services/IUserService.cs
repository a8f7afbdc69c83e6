namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// Makes a signed-in user the current user of the profile database.
    /// </summary>
    internal interface IUserService
    {
        /// <summary>
        /// Registers the user (e-mail and login type) when new, and returns its id.
        /// </summary>
        long SetCurrentUser(string email, string loginType);
    }
}
