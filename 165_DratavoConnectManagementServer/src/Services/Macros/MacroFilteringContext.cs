/*
 * Options for filtering macros: property ids to match or exclude, a serial-number flag and macro
 * type ids to exclude.
 */
namespace Dratavo.Connect.ManagementServer.Services.Macros
{
    public class MacroFilteringContext
    {
        public HashSet<string> PropertyIdsToMatch { get; set; }

        public HashSet<string> PropertyIdsToExclude { get; set; }

        public bool ExcludeSerialNumberRelatedMacros { get; set; }

        public MacroTypeIds ExludeMacroTypeIds { get; set; }
    }
}
