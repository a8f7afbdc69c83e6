/*
 * Flag bits for service control manager access rights; AllAccess is StandardRightsRequired OR-ed
 * with the six listed bits, 0xF0000 | 0x3F.
 */
using System;

#nullable disable
namespace CloudLinkAdminUtility.Utils.ServiceInstaller;

[Flags]
public enum ScmAccessRights
{
  Connect = 1,
  CreateService = 2,
  EnumerateService = 4,
  Lock = 8,
  QueryLockStatus = 16, // 0x00000010
  ModifyBootConfig = 32, // 0x00000020
  StandardRightsRequired = 983040, // 0x000F0000
  AllAccess = 983103, // 0x000F003F
}
