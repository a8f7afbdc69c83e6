/*
 * Reads license, cluster-component and certificate data from a SQL Server database, and runs a few
 * write statements against it. The public query methods each open their own connection and build a
 * column list that grows with the given ProductVersion. They then map rows into info objects, so
 * callers must pass the schema version the database actually has. The certificate helpers work on
 * a connection the caller has already opened. The tuple list from FetchEmptyCertificateDataAsync
 * (row id, thumbprint, UTC expiry) is the input shape TryUpdateEmptyCertificateDataAsync writes
 * back to the same table.
 */
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Exceptions;
using Dratavo.Connect.Common.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Databases;

namespace Dratavo.Connect.Common
{
    public static partial class SQLHelper
    {
        [TestSqlCall("$connStrMainDb")]
        public static async Task<LicenseInfo> QueryLicenseInfoAsync(string connectionString, ProductVersion version)
        {
            string fields = "[LicenseId],[Key],[Type],[Status],[StartDate],[EndDate],[UpdateDate],[Enabled],[DeviceLimit],[ActivationId]";
            // The SFAssetReferenceId column is selected only from 2025.0.0 on. For version
            // 2024.2.0 the query selects ten columns and SFAssetReferenceId stays unset. For
            // 2025.0.0 or later it selects eleven.
            if (version >= new ProductVersion("2025.0.0"))
                fields += ",[SFAssetReferenceId]";

            string query = $"SELECT TOP(1) {fields} FROM Licenses WHERE Enabled = 1;";

            // Each call opens and disposes its own connection. The await using declarations
            // dispose reader, command and connection in reverse order when the method returns.
            await using SqlConnection sqlConnection = new SqlConnection(connectionString);
            await using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
            await sqlConnection.OpenAsync();
            await using SqlDataReader reader = await sqlCommand.ExecuteReaderAsync();

            if (await reader.ReadAsync())
            {
                // The three dates are read by ordinals 4, 5 and 6, which match StartDate, EndDate
                // and UpdateDate in the fields string. Reordering that string would make these
                // reads hit the wrong columns. Other columns are read by name without null checks,
                // so they must hold values.
                LicenseInfo licenseInfo = new LicenseInfo
                {
                    LicenseId = reader.GetInt32("LicenseId"),
                    Key = reader.GetString("Key"),
                    LicenseType = reader.GetInt32("Type"),
                    Status = reader.GetInt32("Status"),
                    StartDate = reader.IsDBNull(4)? null : reader.GetDateTimeOffset(4),
                    EndDate = reader.IsDBNull(5) ? null : reader.GetDateTimeOffset(5),
                    UpdateDate = reader.IsDBNull(6) ? null : reader.GetDateTimeOffset(6),
                    Enabled = reader.GetBoolean("Enabled"),
                    DeviceLimit = reader.GetInt32("DeviceLimit"),
                    ActivationId = reader.GetInt32("ActivationId"),
                };
                // Tests the built column list instead of repeating the version comparison, so the
                // read always matches what the query selected.
                if (fields.Contains("[SFAssetReferenceId]"))
                    licenseInfo.SFAssetReferenceId = reader.GetString("SFAssetReferenceId");
                
                return licenseInfo;
            }

            // When no enabled license row exists, the result is null, not an empty object.
            return null;
        }

        [TestSqlCall("$connStrMainDb")]
        public static async Task<IEnumerable<MsComponentInfo>> QueryMsInstancesInfoAsync(string connectionString)
        {
            // Reads every row, disabled servers included; the Disabled flag is copied so the
            // caller can filter. An empty table gives an empty list.
            string query = $"SELECT ComponentId, ComponentMode, NetworkHost, NetworkPort, Weight, Disabled, ProductVersion FROM ClusterManagementServers";
            await using SqlConnection sqlConnection = new SqlConnection(connectionString);
            await using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
            await sqlConnection.OpenAsync();
            await using SqlDataReader reader = await sqlCommand.ExecuteReaderAsync();

            var result = new List<MsComponentInfo>();
            while (await reader.ReadAsync())
            {
                // Column names differ from property names: NetworkHost becomes Fqdn and
                // NetworkPort becomes ClusterPort. ProductVersion is parsed from its stored text
                // for each row.
                var instance = new MsComponentInfo
                {
                    ComponentId = reader.GetString("ComponentId"),
                    Fqdn = reader.GetString("NetworkHost"),
                    ProductVersion = new ProductVersion(reader.GetString("ProductVersion")),
                    ComponentMode = reader.GetInt32("ComponentMode"),
                    Weight = reader.GetInt32("Weight"),
                    Disabled = reader.GetBoolean("Disabled"),
                    ClusterPort = reader.GetInt32("NetworkPort"),
                };
                result.Add(instance);
            }

            return result;
        }

        [TestSqlCall("$connStrMainDb")]
        public static async Task<IEnumerable<PaComponentInfo>> QueryPaInstancesInfoAsync(string connectionString, ProductVersion version)
        {
            string fields = "[Id],[InternalId],[Name],[Address],[ClusterState],[ClusterRole],[ClusterProtocolAdapterId]";
            // The Version column is selected only from 2024.2.0 on. Below that, ProductVersion on
            // each adapter stays unset.
            if (version >= new ProductVersion("2024.2.0"))
                fields += ",[Version]";

            string query = $"SELECT {fields} FROM ProtocolAdapters;";

            await using SqlConnection sqlConnection = new SqlConnection(connectionString);
            await using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
            await sqlConnection.OpenAsync();
            await using SqlDataReader reader = await sqlCommand.ExecuteReaderAsync();

            var result = new List<PaComponentInfo>();
            while (await reader.ReadAsync())
            {
                // Address and ClusterProtocolAdapterId may be NULL. A NULL Address gives a null
                // Fqdn, and a NULL adapter id gives a null ClusterProtocolAdapterId.
                var instance = new PaComponentInfo
                {
                    Id = reader.GetInt32("Id"),
                    ComponentId = reader.GetString("InternalId"),
                    Fqdn = reader.IsDBNull("Address") ? null : reader.GetString("Address"),
                    ClusterState = reader.GetInt32("ClusterState"),
                    ClusterRole = reader.GetInt32("ClusterRole"),
                    ClusterProtocolAdapterId = reader.IsDBNull("ClusterProtocolAdapterId") ? null : reader.GetInt32("ClusterProtocolAdapterId"),
                };

                if (fields.Contains("[Version]"))
                    instance.ProductVersion = new ProductVersion(reader.GetString("Version"));

                result.Add(instance);
            }

            return result;
        }

        [TestSqlCall("$connStrMainDb", "id")]
        public static async Task<string> GetPaNameByComponentIdAsync(string connectionString, string componentId)
        {
            // The component id is passed as an NVarChar parameter rather than spliced into the SQL
            // text.
            string query = $"SELECT TOP(1) [Name] FROM [ProtocolAdapters] WHERE [InternalId] = @componentId";
            try
            {
                using SqlConnection sqlConnection = new SqlConnection(connectionString);
                await sqlConnection.OpenAsync();
                using var cmd = new SqlCommand(query, sqlConnection);
                cmd.Parameters.Add("@componentId", SqlDbType.NVarChar).Value = componentId;
                // ExecuteScalarAsync yields null when no row matches, so an unknown id returns
                // null. A NULL Name makes the string cast throw, which the catch turns into the
                // same null after logging.
                return (string)await cmd.ExecuteScalarAsync();
            }
            catch
            {
                // Every failure, connection errors included, is logged and mapped to null, so
                // callers see the same result as for a missing adapter.
                Log.Error("Count not retrieve pa name by its component id = {ComponentId}", componentId);
                return null;
            }
        }

        [TestSqlCall("$connStrMainDb")]
        public static async Task<IEnumerable<FsComponentInfo>> QueryFsInstancesInfoAsync(string connectionString,
            ProductVersion version)
        {
            string fields = "[ComponentId],[Host]";
            // From 2025.0.0 two more columns are selected: the per-instance FQDN and HTTPS port.
            if (version >= new ProductVersion("2025.0.0"))
                fields += ",[InstanceFqdn],[InstanceHttpsPort]";

            string query = $"SELECT {fields} FROM ServiceInstances";

            await using SqlConnection sqlConnection = new SqlConnection(connectionString);
            await using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
            await sqlConnection.OpenAsync();
            await using SqlDataReader reader = await sqlCommand.ExecuteReaderAsync();

            var result = new List<FsComponentInfo>();
            while (await reader.ReadAsync())
            {
                var instance = new FsComponentInfo();
                instance.ComponentId = reader.GetString("ComponentId");
                // Host is the fallback. Below 2025.0.0, or with a NULL InstanceFqdn, Fqdn takes
                // the Host value; only a non-null InstanceFqdn overrides it.
                if (fields.Contains("[InstanceFqdn]") && !reader.IsDBNull("InstanceFqdn"))
                {
                    instance.Fqdn = reader.GetString("InstanceFqdn");
                }
                else
                {
                    instance.Fqdn = reader.GetString("Host");
                }

                // HttpsPort is set only when its column was selected; otherwise it keeps its
                // default value.
                if (fields.Contains("[InstanceHttpsPort]"))
                    instance.HttpsPort = reader.GetInt32("InstanceHttpsPort");

                result.Add(instance);
            }

            return result;
        }

        public static async Task ClearApiRefreshTokensAsync(string connStr)
        {
            // The statement has no WHERE clause, so every stored refresh token is removed.
            await ExecQueryAsync(connStr, "DELETE FROM ApiRefreshTokens");
        }

        /// <summary>
        /// Names a configuration table together with its key column and value column.
        /// </summary>
        private record ApplicationConfigTableSchema(string Table, string KeyColumn, string ValueColumn);

        /// <summary>
        /// Writes thumbprint and expiry back to each listed ConnectCertificates row. It also sets
        /// label, component and protocol, a deployed flag of true, and Unknown as the connected
        /// component. Expects sqlConnection to be open already. Each row is committed in its own
        /// transaction, so on a failure the earlier rows stay updated, the failing one is rolled
        /// back, and false is returned with the remaining rows untouched.
        /// </summary>
        private static async Task<bool> TryUpdateEmptyCertificateDataAsync(
            SqlConnection sqlConnection,
            List<(int, string, DateTimeOffset)> emptyThumbprintList,
            string label, string component, string protocol)
        {
            Log.Debug("Updating empty thumbprint, expiry, label, component, deployment state and protocol for existing certificate data");
            // The same thumbprint value goes into both thumbprint and rootCertificateThumbprint.
            string updateQuery = @"update ConnectCertificates set thumbprint = @thumbprint, rootCertificateThumbprint = @thumbprint, " +
                "expiryDate = @expiryDate, label = @label, component = @component, protocol = @protocol, " +
                "isDeployed = @deploymentState, componentConnectedTo = @componentConnectedTo where id = @id";

            using (var cmd = new SqlCommand(updateQuery, sqlConnection))
            {
                for (int i = 0; i < emptyThumbprintList.Count; i++)
                {
                    SqlTransaction sqlTransaction = sqlConnection.BeginTransaction();
                    cmd.Transaction = sqlTransaction;
                    // One command is reused for all rows. Its parameters are therefore cleared and
                    // re-added on each pass, and it is bound to that pass's transaction.
                    cmd.Parameters.Clear();
                    // Tuple items are the row id, the thumbprint and the UTC expiry, in the order
                    // FetchEmptyCertificateDataAsync builds them.
                    cmd.Parameters.Add("@thumbprint", SqlDbType.NVarChar).Value = emptyThumbprintList[i].Item2;
                    cmd.Parameters.Add("@expiryDate", SqlDbType.DateTimeOffset).Value = emptyThumbprintList[i].Item3;
                    cmd.Parameters.Add("@label", SqlDbType.NVarChar).Value = label;
                    cmd.Parameters.Add("@component", SqlDbType.NVarChar).Value = component;
                    cmd.Parameters.Add("@protocol", SqlDbType.NVarChar).Value = protocol;
                    cmd.Parameters.Add("@deploymentState", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = emptyThumbprintList[i].Item1;
                    cmd.Parameters.Add("@componentConnectedTo", SqlDbType.NVarChar).Value = ComponentType.Unknown.ToString();
                    Log.Debug("Empty thumbprint certificate id {Id}", emptyThumbprintList[i].Item1);

                    try
                    {
                        await cmd.ExecuteNonQueryAsync();
                        // Attempt to commit the transaction.
                        sqlTransaction.Commit();
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception, "Could not updated null thumbprint and expiry");
                        sqlTransaction.Rollback();
                        return false;
                    }
                    finally
                    {
                        // Disposing in finally releases the transaction whether it committed or
                        // rolled back.
                        sqlTransaction.Dispose();
                    }
                }

            }

            // Reached only when every row committed; an empty list also returns true.
            return true;
        }

        /// <summary>
        /// Finds ConnectCertificates rows with a NULL thumbprint and decrypts each stored
        /// certificate and its password with dataProtector. It loads them as X509Certificate2 and
        /// returns the id, thumbprint and UTC expiry per row. Runs on a connection the caller has
        /// opened. Any row that cannot be decrypted or loaded stops the whole fetch with an
        /// exception.
        /// </summary>
        private static async Task<List<(int, string, DateTimeOffset)>> FetchEmptyCertificateDataAsync(
            SqlConnection sqlConnection, BaseDataProtector dataProtector)
        {
            Log.Debug("Fetching existing certificate data with empty thumbprint and expiry date");
            List<(int, string, DateTimeOffset)> emptyCertificateDataList = new List<(int, string, DateTimeOffset)>();
            string query = "select Id, Content, Password from ConnectCertificates where thumbprint IS NULL";
            using (var cmd = new SqlCommand(query, sqlConnection))
            {
                try
                {
                    SqlDataReader dataReader = await cmd.ExecuteReaderAsync();
                    while (await dataReader.ReadAsync())
                    {
                        byte[] encryptedCertificate = (byte[])dataReader["Content"];
                        string encryptedPassword = dataReader["Password"].ToString();
                        int id;
                        // The id is parsed from its text form; if parsing fails, id stays 0.
                        int.TryParse(dataReader["id"].ToString(), out id);
                        bool result1 = dataProtector.TryDecrypt(encryptedCertificate, out var certificate);
                        bool result2 = dataProtector.TryDecrypt(encryptedPassword, out var password);
                        // A decryption failure of either value aborts the fetch. The exception
                        // thrown here is caught below and rewrapped.
                        if (!result1 || !result2)
                        {
                            Log.Error("Could not decrypt data from db isCertificateDecrypted::{IsCertificateDecrypted} and isPasswordDecrypted::{IsPasswordDecrypted}", result1, result2);
                            throw new Exception($"Could not decrypt data from db isCertificateDecrypted::{result1} and isPasswordDecrypted::{result2}");
                        }
                        X509Certificate2 x = null;
                        try
                        {
                            // The private key is not persisted on the machine; only Thumbprint and
                            // NotAfter are read from it here.
                            x = new X509Certificate2(certificate, password, X509KeyStorageFlags.Exportable);
                        }
                        catch (System.Security.Cryptography.CryptographicException exce)
                        {
                            Log.Error("Could not create X509Certificate2 object {ExceptionMessage}", exce.Message);
                            throw new Exception("Could not create X509Certificate2 object " + exce.Message);
                        }
                        Log.Debug("Existing certificate with empty thumbprint and expiry date found with certificate id {Result}", id);
                        // NotAfter is in local time, so it is converted to UTC before being
                        // stored. The certificate is disposed once these two values are copied
                        // out.
                        emptyCertificateDataList.Add((id, x.Thumbprint, x.NotAfter.ToUniversalTime()));
                        x.Dispose();
                    }
                    // Closing the reader frees the connection for further commands on it.
                    await dataReader.CloseAsync();
                    
                    return emptyCertificateDataList;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Could not fetch existing thumbprint from db");
                    // Every failure above, the decrypt and certificate errors included, leaves as
                    // one plain Exception whose message embeds the inner exception text.
                    throw new Exception($"Could not fetch null thumbprint and expiry dates {exception}");
                }
            }
        }

        private static async Task ExecuteSimpleQueryAsync(string connectionString, string query, int? commandTimeout = null)
        {
            using SqlConnection sqlConnection = new SqlConnection(connectionString);
            using SqlCommand command = new SqlCommand(query, sqlConnection);
            // Without a timeout, the command keeps the SqlCommand default of 30 seconds.
            if (commandTimeout.HasValue)
                command.CommandTimeout = commandTimeout.Value;
            await sqlConnection.OpenAsync();
            await command.ExecuteNonQueryAsync();
        }
    }
}
