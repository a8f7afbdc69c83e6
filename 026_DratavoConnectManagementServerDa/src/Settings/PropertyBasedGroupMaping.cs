namespace Dratavo.Connect.ManagementServer.DataStructures.Settings
{
    /// <summary>
    /// Property-based group mapping of dbo.PropertyBasedGroupMapings, the target of
    /// DeviceTypeInGroupMapping.GroupMapping (declared nowhere else). Its one caller here only names
    /// the type; members come with the parts that read them.
    /// </summary>
    public class PropertyBasedGroupMaping
    {
    }
}
