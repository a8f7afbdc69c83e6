using BlushingPenguin.JsonPath;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Schema;

using Dratavo.IoT.Common.Definitions.Configuration;
using Dratavo.IoT.Common.DtdMigrations;
using Dratavo.IoT.ManagementServer.DataStructures.Configuration;
using Dratavo.IoT.ManagementServer.DataStructures.Identity;
using Dratavo.IoT.ManagementServer.DataStructures.Identity.Certificate;
using Dratavo.IoT.ManagementServer.DataStructures.Policy;
using Dratavo.IoT.ManagementServer.DataStructures.UserManagement;

using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Net.WebSockets;
using System.Text.Json;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public partial class IOT19178 : Migration
    {
    }
}
