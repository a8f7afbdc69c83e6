/*
 * Bit flags for create, read, update and delete; Read combined with Update gives 6, and all four
 * together give 15.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    [Flags]
    public enum FunctionPermissions
    {
        None = 0,
        Create = 1,
        Read = 2,
        Update = 4,
        Delete = 8
    }
}
