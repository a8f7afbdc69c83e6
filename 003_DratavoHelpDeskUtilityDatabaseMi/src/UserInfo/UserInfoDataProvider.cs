// Written from its callers: the UserInfo service module (its database layer) is absent from the corpus.
// The migration tool reads and adds user records through it (the users are kept in the reporter catalog).
namespace Dratavo.HelpDesk.Service.UserInfo.Database.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// A row of [dbo].[UserInfo]. Any string column may be null. UserType holds the enum name as
    /// UserInfoProvider writes it.
    /// </summary>
    public class UserInfoData
    {
        public int UserInfoId { get; set; }

        public string UserType { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Sid { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string DisplayName { get; set; }

        public string PhoneNumber { get; set; }
    }

    public interface IUserInfoDataProvider
    {
        /// <summary>
        /// Gets the users whose user name and/or e-mail address contains the search text.
        /// </summary>
        ICollection<UserInfoData> Search(string searchText, bool searchByUserName, bool searchByEmail);

        /// <summary>
        /// Inserts a user record and sets its new id.
        /// </summary>
        void Insert(UserInfoData value);
    }

    public sealed class UserInfoDataProvider : IUserInfoDataProvider
    {
        /// <summary>
        /// The order matters: Search reads these columns by ordinals 0 to 9, so reordering them
        /// breaks the mapping.
        /// </summary>
        private const string Columns = "UserInfoId, UserType, UserName, Domain, Sid, Email, FirstName, LastName, DisplayName, PhoneNumber";

        private readonly string _connectionString;

        public UserInfoDataProvider(string connectionString)
        {
            // Only null is rejected; an empty string is not checked until a connection is opened.
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }

        public ICollection<UserInfoData> Search(string searchText, bool searchByUserName, bool searchByEmail)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    // With both flags false nothing matches. A row matching both columns is still
                    // returned once. %, _ and [ in the search text keep their LIKE meaning.
                    command.CommandText = "SELECT " + Columns + " FROM [dbo].[UserInfo] WHERE (@ByUserName = 1 AND UserName LIKE @Pattern) OR (@ByEmail = 1 AND Email LIKE @Pattern)";
                    // For example, "ann" becomes "%ann%". Null text gives "%%", which matches
                    // every non-null value of the chosen columns.
                    command.Parameters.Add(new SqlParameter("@Pattern", SqlDbType.NVarChar) { Value = "%" + (searchText ?? string.Empty) + "%" });
                    command.Parameters.Add(new SqlParameter("@ByUserName", SqlDbType.Bit) { Value = searchByUserName });
                    command.Parameters.Add(new SqlParameter("@ByEmail", SqlDbType.Bit) { Value = searchByEmail });

                    // There is no ORDER BY, so the row order is whatever the server returns.
                    List<UserInfoData> rvalue = new List<UserInfoData>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            rvalue.Add(new UserInfoData
                            {
                                UserInfoId = reader.GetInt32(0),
                                UserType = GetString(reader, 1),
                                UserName = GetString(reader, 2),
                                Domain = GetString(reader, 3),
                                Sid = GetString(reader, 4),
                                Email = GetString(reader, 5),
                                FirstName = GetString(reader, 6),
                                LastName = GetString(reader, 7),
                                DisplayName = GetString(reader, 8),
                                PhoneNumber = GetString(reader, 9)
                            });
                        }
                    }

                    return rvalue;
                }
            }
        }

        public void Insert(UserInfoData value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    // The id comes back in the same batch. SCOPE_IDENTITY ignores identities made
                    // by triggers, and the cast to int lets the result unbox to int below.
                    command.CommandText = "INSERT INTO [dbo].[UserInfo] (UserType, UserName, Domain, Sid, Email, FirstName, LastName, DisplayName, PhoneNumber) " +
                        "VALUES (@UserType, @UserName, @Domain, @Sid, @Email, @FirstName, @LastName, @DisplayName, @PhoneNumber); SELECT CAST(SCOPE_IDENTITY() AS int)";
                    // Null properties are sent as DBNull; a parameter whose Value is null counts
                    // as not supplied and the command fails.
                    command.Parameters.Add(new SqlParameter("@UserType", SqlDbType.NVarChar) { Value = (object)value.UserType ?? DBNull.Value });
                    command.Parameters.Add(new SqlParameter("@UserName", SqlDbType.NVarChar) { Value = (object)value.UserName ?? DBNull.Value });
                    command.Parameters.Add(new SqlParameter("@Domain", SqlDbType.NVarChar) { Value = (object)value.Domain ?? DBNull.Value });
                    command.Parameters.Add(new SqlParameter("@Sid", SqlDbType.NVarChar) { Value = (object)value.Sid ?? DBNull.Value });
                    command.Parameters.Add(new SqlParameter("@Email", SqlDbType.NVarChar) { Value = (object)value.Email ?? DBNull.Value });
                    command.Parameters.Add(new SqlParameter("@FirstName", SqlDbType.NVarChar) { Value = (object)value.FirstName ?? DBNull.Value });
                    command.Parameters.Add(new SqlParameter("@LastName", SqlDbType.NVarChar) { Value = (object)value.LastName ?? DBNull.Value });
                    command.Parameters.Add(new SqlParameter("@DisplayName", SqlDbType.NVarChar) { Value = (object)value.DisplayName ?? DBNull.Value });
                    command.Parameters.Add(new SqlParameter("@PhoneNumber", SqlDbType.NVarChar) { Value = (object)value.PhoneNumber ?? DBNull.Value });
                    // The new id is written into the caller's object, which is how callers get it.
                    value.UserInfoId = (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Maps SQL NULL to null, because GetString alone throws on NULL.
        /// </summary>
        private static string GetString(SqlDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
        }
    }
}
