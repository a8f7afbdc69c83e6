/*
 * Saved search kinds numbered from 1; the default value 0 has no name.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SavedSearches
{
    public enum SavedSearchType
    {
        Device = 1,
        Rule = 2,
        AutoGroupMapping = 3
    }
}
