/*
 * Control codes sent to a service, numbered explicitly from 1 to 10.
 */
#nullable disable
namespace CloudLinkAdminUtility.Utils.ServiceInstaller;

public enum ServiceControl
{
  Stop = 1,
  Pause = 2,
  Continue = 3,
  Interrogate = 4,
  Shutdown = 5,
  ParamChange = 6,
  NetBindAdd = 7,
  NetBindRemove = 8,
  NetBindEnable = 9,
  NetBindDisable = 10, // 0x0000000A
}
