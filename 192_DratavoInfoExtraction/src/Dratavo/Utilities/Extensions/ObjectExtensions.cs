namespace Dratavo.Utilities.Extensions
{
    /// <summary>
    /// Null test as an extension, so it reads at the end of a lookup chain.
    /// </summary>
    public static class ObjectExtensions
    {
        public static bool IsNull(this object value)
        {
            return value == null;
        }
    }
}
