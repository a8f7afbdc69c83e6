namespace Dratavo.Connect.ManagementServer.DataStructures.Settings
{
    /// <summary>
    /// One named global setting stored as JSON (table Settings).
    /// </summary>
    public class Setting : IDatabaseEntity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Json { get; set; }
    }
}
