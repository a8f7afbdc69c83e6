/*
 * Stores, under an Id, a name paired with an integer NextValue; nothing here changes NextValue
 * itself.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class AutoNameIncrementer : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public int NextValue
        {
            get; set;
        }

    }

}
