#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

    /// <inheritdoc />
    public partial class IOT22134 : Migration
    {
    } // end of the 'IOT22134'
