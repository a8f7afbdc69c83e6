/*
 * Chooses Windows (0) or SQL Server login (1) for the DatabaseConnectionModel server connection.
 */
using System.ComponentModel;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    public enum ServerAuthenticationMode
    {
        [Description("Windows authentication mode.")]
        Windows,
        [Description("SQL Server user name and password pairs.")]
        SqlServer
    }
}
