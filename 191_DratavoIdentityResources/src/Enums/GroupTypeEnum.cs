namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// LK:ACT_GROUPTYPE
    /// </summary>
    public enum GroupTypeEnum
    {
        /// <summary>
        /// This is the only defined group type. Any other number does not match a named member.
        /// </summary>
        DB = 1
    }
}
