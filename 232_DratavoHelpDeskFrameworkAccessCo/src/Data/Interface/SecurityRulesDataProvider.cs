namespace Dratavo.HelpDesk.Framework.AccessControl.Data.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Dratavo.HelpDesk.Framework.AccessControl.Database.Interface;

    /// <summary>
    /// Reads the access rules from the service's SQL Server database.
    /// </summary>
    public sealed class SecurityRulesDataProvider : ISecurityRulesDataProvider
    {
        private readonly string _connectionString;

        public SecurityRulesDataProvider(string connectionString)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        /// <summary>
        /// Opens a new connection per call and reads the whole table before returning, so the
        /// connection is closed before the caller enumerates.
        /// </summary>
        public IEnumerable<SecurityRuleData> GetAll()
        {
            var rules = new List<SecurityRuleData>();
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT ResourceName, UserAction, ClaimType, ClaimValue FROM SecurityRules";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position in SELECT order. The first three must
                            // be non-null, because GetString throws on NULL. Only ClaimValue may
                            // be NULL.
                            rules.Add(new SecurityRuleData
                            {
                                ResourceName = reader.GetString(0),
                                UserAction = reader.GetString(1),
                                ClaimType = reader.GetString(2),
                                ClaimValue = reader.IsDBNull(3) ? null : reader.GetString(3)
                            });
                        }
                    }
                }
            }

            return rules;
        }
    }
}
