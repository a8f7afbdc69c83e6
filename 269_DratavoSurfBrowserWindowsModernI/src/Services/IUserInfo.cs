namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// The user whose rows the profile database queries read and write.
    /// </summary>
    internal interface IUserInfo
    {
        /// <summary>
        /// Id in the User table; 0 until a user signs in.
        /// </summary>
        long UserId { get; set; }
    }
}
