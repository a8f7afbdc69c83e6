#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations {
    /// <inheritdoc />
    public partial class IOT21623 : Migration {
    }
}
