/*
 * Shared lower-case keyword strings. Being const, their values are compiled into each assembly
 * that uses them.
 */
namespace Dratavo.NetStandard.Abstractions
{
    public static class Keywords
    {
        public const string Debug   = "debug";
        public const string Mode    = "mode";
        public const string Service = "service";
        public const string Audit   = "audit";
        public const string General = "general";
    }
}
