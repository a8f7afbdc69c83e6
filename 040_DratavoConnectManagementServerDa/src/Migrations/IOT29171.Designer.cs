using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable
namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT29171 : Migration
    {
    }
}
