namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// Enum Extensions
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Splits the flags into list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="flags">The flags.</param>
        /// <returns></returns>
        public static IEnumerable<T> SplitIntoFlags<T>(this T flags) where T : Enum
        {
            // GetValues lists every defined member, including combined members, so a combined
            // member whose bits are all set is yielded too.
            foreach (T flag in Enum.GetValues(typeof(T)))
            {
                // The zero member is skipped, because HasFlag is always true for it.
                // Convert.ToInt32 throws for enum values that do not fit in Int32.
                if (Convert.ToInt32(flag) != 0 && flags.HasFlag(flag))
                {
                    yield return flag;
                }
            }
        }
    }
}
