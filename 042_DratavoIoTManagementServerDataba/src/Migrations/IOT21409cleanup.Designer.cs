namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

    /// <inheritdoc />
    public partial class IOT21409cleanup : Migration {
    }
}
