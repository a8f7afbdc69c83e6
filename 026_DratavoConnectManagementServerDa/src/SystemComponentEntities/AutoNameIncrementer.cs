/*
 * Database row holding, for each name, the next integer value to use.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class AutoNameIncrementer : IDatabaseEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int NextValue { get; set; }
    }
}
