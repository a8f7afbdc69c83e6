/*
 * Saves an installer-supplied certificate into the ConnectCertificates table as one SQL
 * transaction. SaveCertificateFromInstallerAsync exports it to password-protected PFX bytes and
 * notes whether its file name is already stored. It then deletes inactive rows whose root is an
 * active certificate of the same type and protocol. Next it writes the row through the private
 * short insert or, when extra arguments are given, the subclass's long insert, then reads the row
 * id by thumbprint and rewrites the Label from the file name. All helpers share one connection and
 * transaction, so a failure in any of them rolls back every earlier step.
 */
using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Encryption;

namespace Dratavo.IoT.Installer.Common.Actions
{
    public abstract class SaveCertificateFromInstallerActionBase
    {
        /// <summary>
        /// Built in this class's static initializer, so DeclaringType is the base type and
        /// subclasses log under its context too.
        /// </summary>
        protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A non-null instance, even with every field null, switches the save to the subclass's
        /// long insert.
        /// </summary>
        public record ExtraArgs
        {
            public string? Component;
            public string? ComponentId;
            public string? ConnectedTo;
            public string? LinkedRootThumbprint;
        }

        /// <summary>
        /// Called only for non-null extraArgs, between the stale-row delete and the id lookup. An
        /// override must run its commands on the given transaction so they commit or roll back with
        /// the rest; rootThumbprint can arrive null.
        /// </summary>
        protected abstract Task InsertCertificateLongAsync(
            SqlConnection sqlConnection,
            SqlTransaction sqlTransaction,
            string thumbprint,
            DateTime notAfter,
            string certificateType,
            string fileName,
            string pass,
            byte[] certificateBytes,
            string label,
            string protocol,
            string rootThumbprint,
            BaseDataProtector databaseDataProtector,
            ExtraArgs? extraArgs);

        /// <summary>
        /// Order matters: duplicate check, delete, insert, id lookup, label update, then commit.
        /// The export runs before the try block, so an export failure is neither logged nor wrapped
        /// here; the using declaration still disposes the connection.
        /// </summary>
        public async Task SaveCertificateFromInstallerAsync(
            string connectionString,
            X509Certificate2 certificate,
            string certificateType,
            string fileName,
            string pass,
            string label,
            string protocol,
            string? rootThumbprint,
            BaseDataProtector databaseDataProtector,
            ExtraArgs? extraArgs = null)
        {
            Log.Debug(@"SaveCertificate certificateType {CertificateType} ::fileName {FileName}", certificateType, fileName);
            using SqlConnection sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();
            SqlTransaction sqlTransaction = sqlConnection.BeginTransaction();
            // Protected with pass, the same password that is later stored encrypted beside the
            // content.
            byte[] certificateBytes = certificate.Export(X509ContentType.Pfx, pass);

            try
            {
                // Checked before the insert, because afterwards the new row would always match its
                // own file name.
                bool isFileNameDuplicate = await IsConnectCertificateFileNameDuplicateAsync(sqlConnection, sqlTransaction, fileName);
                // Runs before the insert so the active row it looks up is still the previous
                // certificate of this type and protocol, not the one being saved.
                await DeleteConnectCertificateAsync(sqlConnection, sqlTransaction, certificateType, protocol);

                if (extraArgs != null)
                {
                    await InsertCertificateLongAsync(sqlConnection, sqlTransaction, certificate.Thumbprint, certificate.NotAfter, certificateType, fileName, pass, certificateBytes, label, protocol, rootThumbprint, databaseDataProtector, extraArgs);
                }
                else
                {
                    await InsertCertificateShortAsync(sqlConnection, sqlTransaction, certificate.Thumbprint, certificate.NotAfter, certificateType, fileName, pass, certificateBytes, label, protocol, rootThumbprint, databaseDataProtector);
                }

                int currentMaxCertificateId = await FetchConnectCertificateIdAsync(sqlConnection, sqlTransaction, certificate.Thumbprint);
                // Overwrites the label given to the insert: the final Label is the file name,
                // prefixed with the id when the name was already taken.
                await UpdateConnectCertificateLabelAsync(sqlConnection, sqlTransaction, certificate.Thumbprint, isFileNameDuplicate, currentMaxCertificateId, fileName);
                sqlTransaction.Commit();
            }
            catch (Exception exception)
            {
                // The caller gets a plain Exception whose message is "Exception: " plus the
                // original message; the original type and stack trace survive only in this log
                // entry.
                Log.Error(exception, @"Could not save certificates in db");
                sqlTransaction.Rollback();
                throw new Exception("Exception: " + exception.Message);
            }
            finally
            {
                await sqlTransaction.DisposeAsync();
                await sqlConnection.CloseAsync();
            }
        }

        /// <summary>
        /// One batch: deactivate, then upsert keyed by thumbprint, type and protocol together. If
        /// the certificate is its own root, every active or NULL-active row of the protocol is
        /// deactivated whatever its type; otherwise every row of the same type and protocol is. A
        /// null rootThumbprint is sent as NULL, so the equality test is not true and the second
        /// branch runs. The UPDATE leaves RootCertificateThumbprint as it was; only the INSERT sets
        /// it.
        /// </summary>
        private async Task InsertCertificateShortAsync(
            SqlConnection sqlConnection,
            SqlTransaction sqlTransaction,
            string thumbprint,
            DateTime notAfter,
            string certificateType,
            string fileName,
            string pass,
            byte[] certificateBytes,
            string label,
            string protocol,
            string rootThumbprint,
            BaseDataProtector databaseDataProtector)
        {
            string cmdText = @"
                    IF @thumbprint = @rootThumbprint BEGIN
                        UPDATE ConnectCertificates SET isActive = @inActive
                        WHERE Protocol = @protocol AND ( IsActive = @active OR IsActive IS NULL )
                    END ELSE BEGIN
                        UPDATE ConnectCertificates SET isActive = @inActive 
                        WHERE CertificateType = @certificateType AND Protocol = @protocol
                    END
                    IF EXISTS (SELECT * FROM ConnectCertificates 
                               WHERE THUMBPRINT = @thumbprint AND CertificateType = @certificateType AND Protocol = @protocol)
                    BEGIN
                        UPDATE ConnectCertificates SET CertificateType = @certificateType, Filename = @fileName, Password = @password, UploadedTimeStamp = @uploadedTimeStamp, IsActive = @active, ExpiryDate = @expiryDate, Label = @label, Protocol = @protocol, Content = @content
                        WHERE Thumbprint = @thumbprint AND CertificateType = @certificateType AND Protocol = @protocol                 
                    END ELSE BEGIN
                        INSERT INTO ConnectCertificates ([CertificateType], [FileName], [Password], [UploadedTimeStamp], [IsActive], [ExpiryDate], [Thumbprint], [Label], [Protocol], [RootCertificateThumbprint], [Content])
					           VALUES (@certificateType, @fileName, @password, @uploadedTimeStamp, @active, @expiryDate, @thumbprint, @label, @protocol, @rootThumbprint, @content);
                    END";

            using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection, sqlTransaction))
            {
                cmd.Parameters.Add("@certificateType", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@certificateType"].Value = certificateType;

                cmd.Parameters.Add("@fileName", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@fileName"].Value = fileName;

                cmd.Parameters.Add("@thumbprint", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@thumbprint"].Value = thumbprint;

                cmd.Parameters.Add("@rootThumbprint", System.Data.SqlDbType.NVarChar);
                // Null or empty root thumbprints are stored as SQL NULL, not as an empty string.
                cmd.Parameters["@rootThumbprint"].Value = !string.IsNullOrEmpty(rootThumbprint) ? rootThumbprint : DBNull.Value;

                cmd.Parameters.Add("@password", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@password"].Value = databaseDataProtector.Encrypt(pass);

                cmd.Parameters.Add("@active", System.Data.SqlDbType.Bit);
                cmd.Parameters["@active"].Value = true;

                cmd.Parameters.Add("@inActive", System.Data.SqlDbType.Bit);
                cmd.Parameters["@inActive"].Value = false;

                cmd.Parameters.Add("@uploadedTimeStamp", System.Data.SqlDbType.DateTimeOffset);
                cmd.Parameters["@uploadedTimeStamp"].Value = DateTimeOffset.UtcNow;

                cmd.Parameters.Add("@expiryDate", System.Data.SqlDbType.DateTimeOffset);
                // NotAfter is in local time; converting it stores the expiry in UTC like the
                // upload time.
                cmd.Parameters["@expiryDate"].Value = notAfter.ToUniversalTime();

                cmd.Parameters.Add("@label", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@label"].Value = label;

                cmd.Parameters.Add("@protocol", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@protocol"].Value = protocol;

                cmd.Parameters.Add("@content", System.Data.SqlDbType.Binary);
                cmd.Parameters["@content"].Value = databaseDataProtector.Encrypt(certificateBytes);

                await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// True when any row, of any type or protocol, already uses this file name.
        /// </summary>
        private async Task<bool> IsConnectCertificateFileNameDuplicateAsync(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string fileName)
        {
            bool result = false;
            using (SqlCommand cmd = new SqlCommand("SELECT [FileName] FROM [ConnectCertificates] WHERE [FileName] = @fileName", sqlConnection, sqlTransaction))
            {
                cmd.Parameters.Add("@fileName", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@fileName"].Value = fileName;
                SqlDataReader dataReader = await cmd.ExecuteReaderAsync();
                if (dataReader.HasRows)
                {
                    result = true;
                }

                // Closed before the next command on this connection, which allows only one open
                // reader unless multiple active result sets are enabled.
                await dataReader.CloseAsync();
                await dataReader.DisposeAsync();
            }

            return result;
        }

        /// <summary>
        /// If several active rows match, TOP(1) without ORDER BY picks any one of them. If none
        /// matches, the subquery yields NULL, the equality is not true and nothing is deleted.
        /// </summary>
        private async Task DeleteConnectCertificateAsync(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string certificateType, string protocol)
        {
            string cmdText = @"DELETE FROM [ConnectCertificates]
WHERE [IsActive] = @inActive AND [RootCertificateThumbprint] = (
    SELECT TOP(1) [Thumbprint] FROM [ConnectCertificates]
    WHERE [IsActive] = @active AND [CertificateType] = @certificateType and [Protocol] = @protocol
)";

            using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection, sqlTransaction))
            {
                cmd.Parameters.Add("@inActive", System.Data.SqlDbType.Bit);
                cmd.Parameters["@inActive"].Value = false;

                cmd.Parameters.Add("@active", System.Data.SqlDbType.Bit);
                cmd.Parameters["@active"].Value = true;

                cmd.Parameters.Add("@certificateType", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@certificateType"].Value = certificateType;

                cmd.Parameters.Add("@protocol", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@protocol"].Value = protocol;

                await cmd.ExecuteNonQueryAsync();
            }
        }

        private async Task<int> FetchConnectCertificateIdAsync(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string thumbprint)
        {
            // Falls back to 1 when no row has this thumbprint. Only the first row is read, and an
            // Id that does not parse makes TryParse set 0.
            int result = 1;
            using (SqlCommand cmd = new SqlCommand("SELECT [Id] FROM [ConnectCertificates] WHERE [Thumbprint] = @thumbprint", sqlConnection, sqlTransaction))
            {
                cmd.Parameters.Add("@thumbprint", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@thumbprint"].Value = thumbprint;
                SqlDataReader dataReader = await cmd.ExecuteReaderAsync();
                if (dataReader.HasRows)
                {
                    await dataReader.ReadAsync();
                    int.TryParse(dataReader["Id"].ToString(), out result);
                }

                await dataReader.CloseAsync();
                await dataReader.DisposeAsync();
            }

            return result;
        }

        /// <summary>
        /// Sets Label on every row with this thumbprint across types and protocols. Example:
        /// device.pfx already stored and id 42 gives the label "42 device.pfx"; without a duplicate
        /// it stays "device.pfx".
        /// </summary>
        private async Task UpdateConnectCertificateLabelAsync(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string thumbprint, bool isFileNameDuplicate, int currentMaxCertificateId, string fileName)
        {
            string cmdText = @"UPDATE [ConnectCertificates] SET [Label] = @label WHERE [Thumbprint] = @thumbprint";
            using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection, sqlTransaction))
            {
                cmd.Parameters.Add("@thumbprint", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@thumbprint"].Value = thumbprint;

                if (isFileNameDuplicate)
                {
                    fileName = $"{currentMaxCertificateId} {fileName}";
                }

                cmd.Parameters.Add("@label", System.Data.SqlDbType.NVarChar);
                cmd.Parameters["@label"].Value = fileName;

                await cmd.ExecuteNonQueryAsync();
            }
        }
    }
}
