namespace Dratavo.CloudLink.Abstractions.LegacyContracts
{
    using System.Linq;

    /// <summary>
    /// A class that provides extensions for reusable code.
    /// </summary>
    public static class EqualityExtensions
    {
        /// <summary>
        /// A method that compares two byte arrays.
        /// </summary>
        /// <param name="one">The array</param>
        /// <param name="another">the other array</param>
        /// <returns>Returns true if both are equals, false if not.</returns>
        public static bool IsEqualTo(this byte[] one, byte[] another)
        {
            // Two nulls are equal, and a null first array never equals a non-null one. A non-null
            // first array with a null second one throws ArgumentNullException from SequenceEqual
            // and does not return false.
            return (one == null && another == null) ||
                   (one != null && one.SequenceEqual(another));
        }
    }
}
