namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <see cref="IUserInfo" />
    internal sealed class UserInfo : IUserInfo
    {
        /// <summary>
        /// Set by UserService.SetCurrentUser to the current user's id.
        /// </summary>
        public long UserId { get; set; }
    }
}
