/*
 * Gives the IOT2888resetpassword EF Core migration an explicit parameterless constructor.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT2888resetpassword : Migration
    {
        /// <summary>
        /// The empty body adds nothing beyond the base Migration constructor.
        /// </summary>
        public IOT2888resetpassword()
        {
        }
    }
}
