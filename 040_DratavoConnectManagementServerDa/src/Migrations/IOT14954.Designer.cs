#pragma warning disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations {

    /// <inheritdoc />
    public partial class IOT14954 : Microsoft.EntityFrameworkCore.Migrations.Migration {
    }
}
