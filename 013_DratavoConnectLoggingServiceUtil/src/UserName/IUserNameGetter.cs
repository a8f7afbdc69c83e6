namespace Dratavo.Connect.LoggingService.Utilities.UserName
{
    /// <summary>
    /// Implementations must not throw. A null result means the name could not be determined.
    /// </summary>
    public interface IUserNameGetter
    {
        /// <summary>
        /// Returns a user name of the current process owner.
        /// It also handles exceptions in calling <see cref="WindowsIdentity.GetCurrent"/>.
        /// </summary>
        /// <returns>A user name or <c>null</c>.</returns>
        string TryGetCurrentUserName();
    }
}
