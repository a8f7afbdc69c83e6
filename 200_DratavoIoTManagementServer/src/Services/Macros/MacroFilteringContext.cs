/*
 * Carries filter options for choosing macros: property ids to match or exclude, serial-number
 * exclusion and excluded macro types.
 */
namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    public class MacroFilteringContext
    {
        public HashSet<string> PropertyIdsToMatch { get; set; }
        public HashSet<string> PropertyIdsToExclude { get; set; }
        public bool ExcludeSerialNumberRelatedMacros { get; set; }
        public MacroTypeIds ExludeMacroTypeIds { get; set; }
    }
}
