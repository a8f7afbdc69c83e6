/*
 * Service start types, numbered 0 to 4 in declaration order.
 */
#nullable disable
namespace CloudLinkAdminUtility.Utils.ServiceInstaller;

public enum ServiceBootFlag
{
  Start,
  SystemStart,
  AutoStart,
  DemandStart,
  Disabled,
}
