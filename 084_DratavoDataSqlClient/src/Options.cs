/*
 * Holds the connection string, an optional default command timeout, type guard registrations and
 * the allowed SqlDbType lists for strings, date-times and byte arrays. Commands read the
 * connection string, timeout and type guards from this object on each execution. Each list setter
 * checks its new list against a fixed default set before storing it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dratavo.Data.SqlClient.TypeGuards;

namespace Dratavo.Data.SqlClient
{
    public class Options
    {
        // NOTE https://docs.microsoft.com/en-us/dotnet/framework/data/adonet/sql/sqlparameter-allowable-values 
        private static readonly SqlDbType[] DefaultValidStringSqlDbTypes =
        {
            SqlDbType.NVarChar, SqlDbType.VarChar, SqlDbType.NChar, SqlDbType.Char, SqlDbType.NText,
            SqlDbType.Text
        };

        private static readonly SqlDbType[] DefaultValidDateTimeSqlDbTypes =
        {
            SqlDbType.DateTime, SqlDbType.DateTime2, SqlDbType.Date, SqlDbType.SmallDateTime, SqlDbType.Time
        };

        private static readonly SqlDbType[] DefaultValidByteArraySqlDbTypes =
        {
            SqlDbType.VarBinary, SqlDbType.Binary
        };

        /// <summary>
        /// Instances start with their own array copies of the defaults, so the static default
        /// arrays are never handed out through the getters.
        /// </summary>
        private IEnumerable<SqlDbType> _validStringSqlDbTypes = DefaultValidStringSqlDbTypes.ToArray();
        private IEnumerable<SqlDbType> _validDateTimeSqlDbTypes = DefaultValidDateTimeSqlDbTypes.ToArray();
        private IEnumerable<SqlDbType> _validByteArraySqlDbTypes = DefaultValidByteArraySqlDbTypes.ToArray();

        /// <summary>
        /// One container per Options, shared by every command built from it, for input validation
        /// and output conversion.
        /// </summary>
        internal TypeGuardContainer TypeGuardContainer { get; } = new TypeGuardContainer();

        public Options(string connectionString)
        {
            ConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        public IEnumerable<SqlDbType> ValidStringSqlDbTypes
        {
            get => _validStringSqlDbTypes;
            set
            {
                // A replacement list must be non-empty and a subset of the defaults, so it can
                // narrow or reorder the allowed types but never add new ones.
                ValidateSqlDbTypes(value, DefaultValidStringSqlDbTypes, nameof(ValidStringSqlDbTypes));
                // The enumerable is stored as given, without copying it.
                _validStringSqlDbTypes = value;
            }
        }

        public IEnumerable<SqlDbType> ValidDateTimeSqlDbTypes
        {
            get => _validDateTimeSqlDbTypes;
            set
            {
                ValidateSqlDbTypes(value, DefaultValidDateTimeSqlDbTypes, nameof(ValidDateTimeSqlDbTypes));
                _validDateTimeSqlDbTypes = value;
            }
        }

        public IEnumerable<SqlDbType> ValidByteArraySqlDbTypes
        {
            get => _validByteArraySqlDbTypes;
            set
            {
                ValidateSqlDbTypes(value, DefaultValidByteArraySqlDbTypes, nameof(ValidByteArraySqlDbTypes));
                _validByteArraySqlDbTypes = value;
            }
        }

        // https://stackoverflow.com/a/42348004
        public TimeSpan? DefaultCommandTimeout { get; set; }

        internal string ConnectionString { get; }

        public void RegisterTypeGuard<T>(ITypeGuard<T> typeGuard)
        {
            if (typeGuard == null)
                throw new ArgumentNullException(nameof(typeGuard));

            TypeGuardContainer.Register(typeGuard);
        }

        /// <summary>
        /// Rejects null, empty, or any value outside validValues; Except compares as sets, so
        /// duplicates in values are ignored.
        /// </summary>
        private static void ValidateSqlDbTypes(IEnumerable<SqlDbType> values, IEnumerable<SqlDbType> validValues, string paramName)
        {
            string Serialize(IEnumerable<SqlDbType> sqlDbTypes) => string.Join(", ", sqlDbTypes.Select(x => $"{nameof(SqlDbType)}.{x}"));

            if (values == null)
                throw new ArgumentNullException(paramName);

            if (!values.Any())
                throw new ArgumentException("At least one SqlDbType has to be provided", paramName);

            var invalidSqlDbTypes = values.Except(validValues)
                .ToArray();

            // For example, setting ValidStringSqlDbTypes to [NVarChar, Int] throws with actual
            // value "[SqlDbType.Int]" and lists the six allowed string types.
            if (invalidSqlDbTypes.Any())
            {
                throw new ArgumentOutOfRangeException(paramName, $"[{Serialize(invalidSqlDbTypes)}]",
                    $"Allowed values are [{Serialize(validValues)}]");
            }
        }
    }
}
