using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250314142543_IOT-23812-Session-Cookie-not-being-invalidated")]
    public partial class IOT23812SessionCookienotbeinginvalidated : Migration
    {
    }
}
