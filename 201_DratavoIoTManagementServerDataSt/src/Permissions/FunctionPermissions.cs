/*
 * Bit flags for create, read, update and delete rights that combine with |; for example, Read |
 * Update is 6.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    [Flags]
    public enum FunctionPermissions
    {
        None = 0x0,
        Create = 0x1,
        Read = 0x2,
        Update = 0x4,
        Delete = 0x8
    }
}
