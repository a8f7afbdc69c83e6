/*
 * Builds, for this migration class, a text list of added permission type ids shaped like the rows
 * of a SQL VALUES clause.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT14535adminmoreperms : Migration
    {
        /// <summary>
        /// Each enum member is cast to its integer value, giving five parenthesized rows joined by
        /// commas with no trailing comma.
        /// </summary>
        private readonly string newPermissionValues =
            $"({(int)PermissionType.ManagedDeviceRename})," +
            $"({(int)PermissionType.ManagedDeviceGroupDelete})," +
            $"({(int)PermissionType.ManagedDeviceGroupRename})," +
            $"({(int)PermissionType.ManagedDeviceTags})," +
            $"({(int)PermissionType.ManagedDeviceGeofence})";
    }
}
