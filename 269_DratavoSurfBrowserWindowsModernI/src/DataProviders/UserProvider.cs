/*
 * Manages rows of the User table, keyed by email and login type together. AddUser inserts a row,
 * GetUserId looks up its id and IsUserExists checks that it is there. Each method opens its own
 * connection and binds values as parameters. Unlike the tab and settings providers, these queries
 * carry no user condition.
 */
using Microsoft.Data.Sqlite;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using System;
using System.Data;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    internal sealed class UserProvider : IUserProvider
    {
        private const string EmailParameter = "@Email";
        private const string LoginTypeParameter = "@LoginType";
        private readonly IDatabase _database;

        public UserProvider(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <summary>
        /// No input check or duplicate test is made here, so calling twice with the same pair adds
        /// a second row unless the table forbids it. Returns the affected row count, not the new
        /// id.
        /// </summary>
        public long AddUser(string email, string loginType)
        {
            var query = new SqliteQueryBuilder()
                .InsertInto("User")
                .Columns("Email", "LoginType")
                .Values(EmailParameter, LoginTypeParameter)
                .Build();

            long result = 0;
            using SqliteConnection connection = _database.Connection;
            connection.Open();

            using var command = new SqliteCommand(query, connection);
            command.Parameters.AddWithValue(EmailParameter, email);
            command.Parameters.AddWithValue(LoginTypeParameter, loginType);
            result = command.ExecuteNonQuery();

            return result;
        }

        public long GetUserId(string email, string loginType)
        {
            // An empty email throws ArgumentNullException as well, not only null; loginType is not
            // checked.
            if (string.IsNullOrEmpty(email))
            {
                throw new ArgumentNullException(nameof(email));
            }

            var query = new SqliteQueryBuilder()
                .Select("UserId")
                .From("User")
                .Where()
                .EqualTo("Email", EmailParameter)
                .And()
                .EqualTo("LoginType", LoginTypeParameter)
                .Build();

            using var connection = _database.Connection;
            connection.Open();

            using var command = new SqliteCommand(query, connection);
            command.Parameters.AddWithValue(EmailParameter, email);
            command.Parameters.AddWithValue(LoginTypeParameter, loginType);
            var scalarResult = command.ExecuteScalar();

            // Returns -1 when no row matches, when the column is NULL, or when its text is not a
            // valid long. When several rows match, ExecuteScalar takes the first.
            return scalarResult != null
                   && scalarResult != DBNull.Value
                   && long.TryParse(scalarResult.ToString(), out var userId)
                ? userId
                : -1;
        }

        /// <summary>
        /// Runs the same query as GetUserId but only tests whether a non-NULL UserId came back.
        /// </summary>
        public bool IsUserExists(string email, string loginType)
        {
            if (string.IsNullOrEmpty(email))
            {
                throw new ArgumentNullException(nameof(email));
            }

            var query = new SqliteQueryBuilder()
                .Select("UserId")
                .From("User")
                .Where()
                .EqualTo("Email", EmailParameter)
                .And()
                .EqualTo("LoginType", LoginTypeParameter)
                .Build();

            using SqliteConnection connection = _database.Connection;
            connection.Open();
            
            using var command = new SqliteCommand(query, connection);
            command.Parameters.AddWithValue(EmailParameter, email); 
            command.Parameters.AddWithValue(LoginTypeParameter, loginType);
            var userId = command.ExecuteScalar();

            return userId != null && userId != DBNull.Value;
        }
    }
}
