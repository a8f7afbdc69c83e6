using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class ReInit : DbMigration, IMigrationMetadata
    {
    }
}
