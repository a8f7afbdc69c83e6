using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231204211504_IOT-18296-ldap3")]
    public partial class IOT18296ldap3 : Migration
    {
    }
}
