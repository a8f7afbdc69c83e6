/*
 * Saves one certificate into ConnectCertificates as a single SQL batch on the caller's connection
 * and transaction. The batch first deactivates earlier certificates. When the thumbprint equals
 * the root thumbprint, it deactivates every active or unset row for the protocol. Otherwise it
 * deactivates only rows with the same type, protocol, component, connected-to value and component
 * id (or a NULL id). It then updates the row with the same thumbprint, type and protocol, or
 * inserts a new active, deployed row, with the password and certificate bytes encrypted first.
 */
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Encryption;
using System.Data;

namespace Dratavo.Connect.Installer.Common.Actions
{
    /// <summary>
    /// Action to save a certificate from the installer
    /// </summary>
    public class SaveCertificateFromInstallerActionV1 : SaveCertificateFromInstallerActionBase
    {
        /// <inheritdoc />
        protected override async Task InsertCertificateLongAsync(SqlConnection sqlConnection,
            SqlTransaction sqlTransaction, string thumbprint, DateTime notAfter, string certificateType,
            string fileName, string pass, byte[] certificateBytes, string? label, string protocol,
            string? rootThumbprint, BaseDataProtector databaseDataProtector, ExtraArgs extraArgs)
        {
            //Add the command
            string query =
                @"IF @thumbprint = @rootThumbprint BEGIN
                    UPDATE ConnectCertificates SET IsActive = @inActive
                    WHERE Protocol = @protocol AND ( IsActive = @active OR IsActive IS NULL )
                END ELSE BEGIN
                    UPDATE ConnectCertificates SET IsActive = @inActive 
                    WHERE CertificateType = @certificateType AND Protocol = @protocol AND Component = @component
                        AND ComponentConnectedTo = @componentConnectedTo AND (ComponentId = @componentId OR ComponentId IS NULL)
                END
                IF EXISTS (SELECT * FROM ConnectCertificates 
                           WHERE THUMBPRINT = @thumbprint AND CertificateType = @certificateType AND Protocol = @protocol)
                BEGIN
                    UPDATE ConnectCertificates SET CertificateType = @certificateType, Filename = @fileName, Password = @password, UploadedTimeStamp = @uploadedTimeStamp, IsActive = @active, ExpiryDate = @expiryDate, Label = @label, Protocol = @protocol, Component = @component, IsDeployed = @deploymentState, ReadyToSwitch = @readyToSwitch, ComponentConnectedTo = @componentConnectedTo, Content = @content, ComponentId = @componentId
                    WHERE Thumbprint = @thumbprint AND CertificateType = @certificateType AND Protocol = @protocol              
                END ELSE BEGIN
                    INSERT  INTO ConnectCertificates VALUES  (@certificateType, @fileName, @password, @uploadedTimeStamp, @thumbprint, @active, @expiryDate, @label, @protocol, @component, @deploymentState, @rootThumbprint, @readyToSwitch, @componentConnectedTo, @inActive, @content, @componentId);
                END";
            
            // Deactivation and upsert run in one command on the caller's transaction, so they
            // commit or roll back together; the INSERT gives values without column names, so their
            // order must match the table's column order.
            await using var cmd = new SqlCommand(query, sqlConnection, sqlTransaction);
            cmd.Parameters.Add("@certificateType", SqlDbType.NVarChar);
            cmd.Parameters["@certificateType"].Value = certificateType;
            
            cmd.Parameters.Add("@fileName", SqlDbType.NVarChar);
            cmd.Parameters["@fileName"].Value = fileName;
            
            cmd.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
            cmd.Parameters["@thumbprint"].Value = thumbprint;

            cmd.Parameters.Add("@rootThumbprint", SqlDbType.NVarChar);
            // Null or empty becomes NULL, so the batch's "@thumbprint = @rootThumbprint" test is
            // never true and the narrower ELSE deactivation runs.
            cmd.Parameters["@rootThumbprint"].Value = string.IsNullOrEmpty(rootThumbprint) ? DBNull.Value : rootThumbprint;
            
            cmd.Parameters.Add("@password", SqlDbType.NVarChar);
            // Only the encrypted form of the password reaches the database.
            cmd.Parameters["@password"].Value = databaseDataProtector.Encrypt(pass);
            
            cmd.Parameters.Add("@active", SqlDbType.Bit);
            cmd.Parameters["@active"].Value = true;

            // Used both to deactivate older rows and as one of the inserted values.
            cmd.Parameters.Add("@inActive", SqlDbType.Bit);
            cmd.Parameters["@inActive"].Value = false;
            
            cmd.Parameters.Add("@uploadedTimeStamp", SqlDbType.DateTimeOffset);
            // Upload time is taken in UTC when the parameters are built, not from the database
            // clock.
            cmd.Parameters["@uploadedTimeStamp"].Value = DateTimeOffset.UtcNow;
            
            cmd.Parameters.Add("@expiryDate", SqlDbType.DateTimeOffset);
            // A DateTime of unspecified kind is treated as local time by ToUniversalTime before
            // storage.
            cmd.Parameters["@expiryDate"].Value = notAfter.ToUniversalTime();
            
            cmd.Parameters.Add("@label", SqlDbType.NVarChar);
            // Only null becomes NULL here; an empty label is stored as an empty string.
            cmd.Parameters["@label"].Value = label ?? (object)DBNull.Value;

            cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
            cmd.Parameters["@protocol"].Value = protocol;
            
            cmd.Parameters.Add("@component", SqlDbType.NVarChar);
            cmd.Parameters["@component"].Value = extraArgs.Component;

            cmd.Parameters.Add("@deploymentState", SqlDbType.Bit);
            cmd.Parameters["@deploymentState"].Value = true;

            cmd.Parameters.Add("@readyToSwitch", SqlDbType.Bit);
            cmd.Parameters["@readyToSwitch"].Value = false;

            cmd.Parameters.Add("@componentConnectedTo", SqlDbType.NVarChar);
            // A missing connected-to value is stored as the Unknown name, and the deactivation
            // filter matches on that same value.
            cmd.Parameters["@componentConnectedTo"].Value = extraArgs.ConnectedTo ?? ComponentType.Unknown.ToString();

            cmd.Parameters.Add("@content", SqlDbType.Binary);
            cmd.Parameters["@content"].Value = databaseDataProtector.Encrypt(certificateBytes);
            
            cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
            // With NULL here, "ComponentId = @componentId" is never true, so only rows whose id is
            // NULL are deactivated.
            cmd.Parameters["@componentId"].Value = string.IsNullOrEmpty(extraArgs.ComponentId) ? DBNull.Value : extraArgs.ComponentId;
            // SQL errors surface as exceptions to the caller, which owns the transaction.
            await cmd.ExecuteNonQueryAsync();
        }
    }
}
