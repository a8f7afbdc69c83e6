/*
 * Collects many SQL statements into one command text and runs them in a single round trip. Each
 * AddStatement call renames the statement's local placeholders @p0, @p1, ... to batch-wide names
 * @P0, @P1, ... from a running counter. The WithParameters call that follows binds values to those
 * same names with its own counter, so values must come in the same order and number as the
 * placeholders. Once the text or placeholder count passes its limit, IsDone turns true and later
 * statements are dropped, so the caller should execute and start a new builder.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.Connect.Common
{
    public class ParameterizedQueryBuilder
    {
        private StringBuilder sb;
        private SqlCommand commandCurrent;
        public bool IsDone { get; private set; }  // when we hit a query size limit, this changes to true to prompt for ending the current batch and starting another

        /// <summary>
        /// Next batch-wide index given to a placeholder found in statement text; it must equal
        /// globalParamIndexProvided before any Exec call.
        /// </summary>
        private int globalParamIndexReferenced;
        /// <summary>
        /// Next batch-wide index bound to a value by WithParameters.
        /// </summary>
        private int globalParamIndexProvided;

        private const int MAX_QUERY_SIZE = 100000;       // maximum characters in a query
        private const int MAX_PARAMS_PER_BATCH = 1000;    // maximum parameters per call


        public ParameterizedQueryBuilder()
        {
            sb = new StringBuilder();
            commandCurrent = new SqlCommand();
        }

        public ParameterizedQueryBuilder AddStatement(string sqlWithParams)
        {

            // The check runs before appending, so a batch can end above either limit by one
            // statement; a rejected statement is neither appended nor counted.
            if (sb.Length > MAX_QUERY_SIZE || globalParamIndexReferenced >= MAX_PARAMS_PER_BATCH)           // if we have hit our query size limit, or the parameter limit, then STOP.  mark isDone to true.
            {
                IsDone = true;
                return this;
            }

            // Probes @p0, @p1, ... in order and stops at the first index missing from the text, so
            // local placeholders must be numbered from @p0 without gaps. For example, with three
            // placeholders already referenced, 'VALUES (@p0, @p1)' becomes 'VALUES (@P3, @P4)' and
            // the counter ends at 5.
            int paramIndex = 0;
            bool hasMore = false;
            do
            {
                hasMore = false;
                var paramName = $"@p{paramIndex++}";
                // The (?!\d) lookahead stops @p1 from matching inside @p10, and the case-sensitive
                // match keeps renamed @P names from being matched again.
                if (Regex.IsMatch(sqlWithParams, paramName + @"(?!\d)"))
                {
                    var parameterNameAfterReplacement = $"@P{globalParamIndexReferenced++}";
                    sqlWithParams = Regex.Replace(sqlWithParams, paramName + @"(?!\d)", parameterNameAfterReplacement);
                    hasMore = true;
                    continue;
                }

            } while (hasMore);

            sb.Append(sqlWithParams);
            // The trailing space separates consecutive statements in the combined text.
            sb.Append(" ");

            return this;
        }


        public ParameterizedQueryBuilder WithParameters(params object[] values)
        {
            // Each value takes the next batch-wide name in call order. A null becomes DBNull.Value
            // because ADO.NET treats a null Value as no value supplied.
            for (int i = 0; i < values.Length; i++)
            {
                var parameterNameAfterReplacement = $"@P{globalParamIndexProvided++}";
                if (values[i] != null)
                {
                    commandCurrent.Parameters.AddWithValue(parameterNameAfterReplacement, values[i]);
                }
                else
                {
                    commandCurrent.Parameters.AddWithValue(parameterNameAfterReplacement, DBNull.Value);
                }
            }

            return this;
        }


        public void Exec(string connectionString)
        {
            // Comparing only the counts catches missing or extra values but not values given in
            // the wrong order.
            if (globalParamIndexProvided != globalParamIndexReferenced)
            {
                throw new Exception("cannot exec query. params mismatch");
            }

            // An empty batch sends nothing to the server.
            if (sb.Length > 0)
            {
                commandCurrent.CommandText = sb.ToString();
                using (SqlConnection c = new SqlConnection(connectionString))
                {
                    c.Open();
                    commandCurrent.Connection = c;
                    var tmp = commandCurrent.ExecuteNonQuery();
                    c.Close();
                }
            }
        }

        public void Exec(SqlConnection sqlConnection)
        {
            if (globalParamIndexProvided != globalParamIndexReferenced)
            {
                throw new Exception("cannot exec query. params mismatch");
            }

            if (sb.Length > 0)
            {
                commandCurrent.CommandText = sb.ToString();
                commandCurrent.Connection = sqlConnection;
                var tmp = commandCurrent.ExecuteNonQuery();
            }
        }


        public async Task ExecAsync(SqlConnection sqlConnection)
        {
            if (globalParamIndexProvided != globalParamIndexReferenced)
            {
                throw new Exception("cannot exec query. params mismatch");
            }
            
            if (sb.Length > 0)
            {
                commandCurrent.CommandText = sb.ToString();
                commandCurrent.Connection = sqlConnection;
                await commandCurrent.ExecuteNonQueryAsync();
            }
        }



        /// <summary>
        /// When given, the transaction is attached before execution; a null transaction leaves the
        /// command's Transaction unchanged.
        /// </summary>
        public void Exec(SqlConnection sqlConnection, SqlTransaction transaction = null)
        {
            if (globalParamIndexProvided != globalParamIndexReferenced)
            {
                throw new Exception("cannot exec query. params mismatch");
            }

            if (sb.Length > 0)
            {
                commandCurrent.CommandText = sb.ToString();
                commandCurrent.Connection = sqlConnection ;
                if (transaction != null)
                {
                    commandCurrent.Transaction = transaction;
                }
                var tmp = commandCurrent.ExecuteNonQuery();
            }
        }



        public override string ToString()
        {
            StringBuilder sbParams = new StringBuilder();
            // Only the first 20 name/value pairs are appended after the SQL text, which keeps the
            // string short for large batches.
            int maxParams = 20;
            foreach (SqlParameter parameter in commandCurrent.Parameters)
            {
                sbParams.Append($"{parameter.ParameterName} = {parameter.Value} ");
                maxParams--;
                if (maxParams <= 0)
                {
                    // this is to prevent memory issues for massive queries
                    break;
                }
            }

            return sb.ToString() + sbParams.ToString();
        }

    }
}
