/*
 * Scopes SQLite queries to a user by adding a user id condition to a query builder and a user id
 * parameter to a command. The condition's column defaults to UserId.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal interface ISqliteUserQueryHelper
    {
        void AddUserIdCondition(SqliteQueryBuilder builder, string userIdColumn = "UserId");

        void AddUserIdParameter(SqliteCommand command);
    }
}
