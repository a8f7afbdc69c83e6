namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Closure-table row for group ancestry; Depth counts the steps to the ancestor in ParentId.
    /// </summary>
    public class DeviceGroupClosure : IDatabaseEntity
    {
        public int Id       { get; set; }
        public int ParentId { get; set; } // This is the PARENT device group id
        public int Depth    { get; set; } // Positive Integers
    }
}
