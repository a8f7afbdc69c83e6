namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Closure-table row for device type ancestry; Depth counts the steps to the ancestor.
    /// </summary>
    public class DeviceTypeClosure : IDatabaseEntity
    {
        public int Id       { get; set; }

        public int ParentId { get; set; } // This is the PARENT device type id
        public int Depth    { get; set; } // Positive Integers
    }
}
