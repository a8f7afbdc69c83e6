/*
 * Maps between agent names and nullable integer ids in both directions.
 */
namespace Dratavo.TelnoNex.Persistence.Abstractions.Deprecated
{
    public interface ICloudLinkAgentNameIdMap
    {
        string GetName(int? id);
        int? GetId(string name);
    }
}
