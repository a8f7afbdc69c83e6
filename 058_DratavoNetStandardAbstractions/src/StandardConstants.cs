/*
 * Shared constant names, including the default JSON settings file name, inlined into callers as
 * const values.
 */
namespace Dratavo.NetStandard.Abstractions
{
    public static class StandardConstants
    {
        public const string Dratavo             = "DRATAVO";
        public const string MobiControl      = "MobiControl";
        public const string AppSettingsFileName = "appsettings.json";
   }
}
