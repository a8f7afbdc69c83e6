namespace Dratavo.Connect.ManagementServer.Cache;


public partial class DeviceInternalInfoCache
{
   /// <summary>
   /// Performs bulk update of DeviceToApiDeviceIds.
   /// Do not forget to add new entry in the TVP (User Defined Table), as well as making required modifications in any
   /// additional SQL scripts
   /// </summary>
   const string ModifySql =
@"UPDATE x SET [ApiDeviceId] = u.ApiDeviceId
FROM DeviceToApiDeviceIds x 
JOIN @TableParam u
ON u.DeviceId = x.DeviceId
   AND u.ProtocolInstanceId = x.ProtocolInstanceId";

}
