/*
 * Declares an empty, parameterless public constructor for the IOT18328 Entity Framework Core
 * migration.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations;

using Microsoft.EntityFrameworkCore.Migrations;

public partial class IOT18328 : Migration
{
    /// <summary>
    /// Runs only the base Migration constructor and adds no state of its own.
    /// </summary>
    public IOT18328()
    {
    }
}
