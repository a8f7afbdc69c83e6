/*
 * Error severity levels, numbered 0 to 3 in declaration order from Ignore to Critical.
 */
#nullable disable
namespace CloudLinkAdminUtility.Utils.ServiceInstaller;

public enum ServiceError
{
  Ignore,
  Normal,
  Severe,
  Critical,
}
