/*
 * Declares an Entity Framework Core migration class with an empty public constructor.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

public partial class IOT18521removetek : Migration
{
    /// <summary>
    /// Does no setup, so creating the migration leaves only the base Migration state.
    /// </summary>
    public IOT18521removetek()
    {
    }
}
