/*
 * Formats five permission values as text for this migration class.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <summary>IOT-14535, Admin Role missing permissions</summary>
    public partial class IOT14535adminmoreperms : Migration
    {
        /// <summary>
        /// Each enum member is cast to its integer value and wrapped in parentheses, with commas
        /// between them, giving a one-column row list shaped like "(a),(b),…,(e)".
        /// </summary>
        private readonly string newPermissionValues = $"({(int)Permissions.RunAdHocScript}),({(int)Permissions.DeleteAdHocCommand}),({(int)Permissions.CreateScript}),({(int)Permissions.EditScript}),({(int)Permissions.RunScriptOnDevices})";
    }
}
