using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.WebEntities.DtdSupport.DataStructures;
using Dratavo.Connect.ManagementServer.WebEntities.Tables;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT18328 : Migration
    {
    }
}
