using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage;
using Serilog;
using SqExpress;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT19936extractfiletokensfromjson : Migration
    {

    }
}
