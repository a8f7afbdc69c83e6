/*
 * Gives the IOT19636 migration a public parameterless constructor that only calls the base
 * Migration constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT19636 : Migration
{
    public IOT19636() : base()
    {
    }
}
}
