/*
 * Flag bits for access rights on a single service, combined with bitwise OR.
 */
using System;

#nullable disable
namespace CloudLinkAdminUtility.Utils.ServiceInstaller;

[Flags]
public enum ServiceAccessRights
{
  QueryConfig = 1,
  ChangeConfig = 2,
  QueryStatus = 4,
  EnumerateDependants = 8,
  Start = 16, // 0x00000010
  Stop = 32, // 0x00000020
  PauseContinue = 64, // 0x00000040
  Interrogate = 128, // 0x00000080
  UserDefinedControl = 256, // 0x00000100
  Delete = 65536, // 0x00010000
  StandardRightsRequired = 983040, // 0x000F0000
  /// <summary>
  /// 0xF0000 | 0x1FF: all nine low bits plus StandardRightsRequired, which already contains Delete
  /// (0x10000).
  /// </summary>
  AllAccess = 983551, // 0x000F01FF
}
