/*
 * Unknown (-1) and NotFound (0) sit outside the positive status codes 1 to 7.
 */
#nullable disable
namespace CloudLinkAdminUtility.Utils.ServiceInstaller;

public enum ServiceState
{
  Unknown = -1, // 0xFFFFFFFF
  NotFound = 0,
  Stopped = 1,
  StartPending = 2,
  StopPending = 3,
  Running = 4,
  ContinuePending = 5,
  PausePending = 6,
  Paused = 7,
}
