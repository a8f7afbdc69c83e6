namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// LK: CT_INDUSTRY
    /// </summary>
    public enum IndustryTypesEnum
    {
        /// <summary>
        /// This is the only defined industry. Any other stored number does not map to a named
        /// member.
        /// </summary>
        INFORMATIONTECHNOLOGY = 1,
    }
}
