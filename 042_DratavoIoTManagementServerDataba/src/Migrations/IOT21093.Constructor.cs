using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT21093 : Migration
    {
        /// <inheritdoc />
        public IOT21093()
        {

        }
    }
}
