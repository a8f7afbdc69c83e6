#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250217143748_IOT-22134")]
    public partial class IOT22134 : Migration
    {
    } // end of the 'IOT22134'
