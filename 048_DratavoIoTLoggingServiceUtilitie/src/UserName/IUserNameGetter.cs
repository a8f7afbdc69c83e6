namespace Dratavo.IoT.LoggingService.Utilities.UserName
{
    /// <summary>
    /// Returns the current user name, or null when it cannot be found.
    /// </summary>
    public interface IUserNameGetter
    {
        /// <summary>
        /// Best-effort current user name.
        /// </summary>
        string TryGetCurrentUserName();
    }
}
