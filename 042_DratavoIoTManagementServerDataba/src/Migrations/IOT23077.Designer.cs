using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Dratavo.IoT.ManagementServer.Database.DatabaseEntities.Entities;
using Dratavo.IoT.ManagementServer.DataStructures.Dto;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250122140258_IOT-23077")]
    public partial class IOT23077 : Migration
    {
    }
}
