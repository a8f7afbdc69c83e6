namespace Dratavo.TelnoNex.DraveNia.Interfaces
{
    /// <summary>
    /// Interface denotes that the object is related to an user.
    /// </summary>
    public interface IHaveUserId
    {
        /// <summary>
        /// Gets id of the user on whom the object is related to.
        /// </summary>
        string UserId { get; }
    }
}
