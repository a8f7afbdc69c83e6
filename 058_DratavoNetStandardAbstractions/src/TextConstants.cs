/*
 * Single-character separator strings shared as compile-time constants.
 */
namespace Dratavo.NetStandard.Abstractions
{
    public static class TextConstants
    {
        public const string Space       = " ";
        public const string Underscore  = "_";
    }
}
