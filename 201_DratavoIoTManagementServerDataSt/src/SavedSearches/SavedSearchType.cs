/*
 * Saved search kinds numbered from 1: Device is 1, Rule is 2 and AutoGroupMapping is 3.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SavedSearches
{
    public enum SavedSearchType
    {
        Device = 1,
        Rule,
        AutoGroupMapping
    }
}
