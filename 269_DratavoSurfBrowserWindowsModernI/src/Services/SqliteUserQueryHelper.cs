using System;
using Microsoft.Data.Sqlite;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// Limits the queries of the data providers to the rows of the current user.
    /// </summary>
    internal sealed class SqliteUserQueryHelper : ISqliteUserQueryHelper
    {
        private const string UserIdParameter = "@UserId";
        private readonly IUserInfo _userInfo;

        public SqliteUserQueryHelper(IUserInfo userInfo)
        {
            _userInfo = userInfo ?? throw new ArgumentNullException(nameof(userInfo));
        }

        /// <summary>
        /// Appends "WHERE column = @UserId"; further conditions follow with And().
        /// </summary>
        public void AddUserIdCondition(SqliteQueryBuilder builder, string userIdColumn = "UserId")
        {
            builder.Where().EqualTo(userIdColumn, UserIdParameter);
        }

        public void AddUserIdParameter(SqliteCommand command)
        {
            command.Parameters.AddWithValue(UserIdParameter, _userInfo.UserId);
        }
    }
}
