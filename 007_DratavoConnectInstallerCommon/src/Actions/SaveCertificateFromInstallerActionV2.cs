/*
 * Saves one certificate record to the ConnectCertificates table as a single T-SQL batch on the
 * caller's connection and transaction. The batch first deactivates the certificates the new one
 * replaces. It then updates the row with the same thumbprint, type and protocol, or inserts a new
 * row if none exists. The password and certificate bytes pass through the supplied data protector
 * before they reach the database, and empty optional strings are stored as NULL.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Encryption;

namespace Dratavo.Connect.Installer.Common.Actions
{
    /// <summary>
    /// Long-form save for the schema that adds LinkedRootCertificateThumbprint as the last column
    /// of ConnectCertificates.
    /// </summary>
    public class SaveCertificateFromInstallerActionV2 : SaveCertificateFromInstallerActionBase
    {
        /// <summary>
        /// Runs inside the transaction passed in and never commits, so commit or rollback stays
        /// with the caller. The component, connected-to, component id and linked root values come
        /// from extraArgs.
        /// </summary>
        protected override async Task InsertCertificateLongAsync(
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
            ExtraArgs extraArgs)
        {
            // Unlike the other schema, the self-root branch also limits deactivation to the same
            // component, so roots of other components stay active.
            string insertCertQuery = @"IF @thumbprint = @rootThumbprint BEGIN
                    UPDATE ConnectCertificates SET IsActive = @inActive 
                    WHERE Protocol = @protocol AND Component = @component AND ( IsActive = @active OR IsActive IS NULL )
                END ELSE BEGIN
                    UPDATE ConnectCertificates SET IsActive = @inActive 
                    WHERE CertificateType = @certificateType AND Protocol = @protocol AND Component = @component
                        AND ComponentConnectedTo = @componentConnectedTo AND (ComponentId = @componentId OR ComponentId IS NULL)
                END
                IF EXISTS (SELECT * FROM ConnectCertificates 
                           WHERE Thumbprint = @thumbprint AND CertificateType = @certificateType AND Protocol = @protocol) 
                BEGIN
                    UPDATE ConnectCertificates SET CertificateType = @certificateType, Filename = @fileName, Password = @password, UploadedTimeStamp = @uploadedTimeStamp, IsActive = @active, ExpiryDate = @expiryDate, Label = @label, Protocol = @protocol, Component = @component, IsDeployed = @deploymentState, ReadyToSwitch = @readyToSwitch, ComponentConnectedTo = @componentConnectedTo, Content = @content, ComponentId = @componentId, LinkedRootCertificateThumbprint = @linkedRootCertificateThumbprint
                    WHERE Thumbprint = @thumbprint AND CertificateType = @certificateType AND Protocol = @protocol              
                END ELSE BEGIN
                    INSERT  INTO ConnectCertificates VALUES  (@certificateType, @fileName, @password, @uploadedTimeStamp, @thumbprint, @active, @expiryDate, @label, @protocol, @component, @deploymentState, @rootThumbprint, @readyToSwitch, @componentConnectedTo, @inActive, @content, @componentId, @linkedRootCertificateThumbprint);
                END";

            // Deactivation runs before the upsert, so the row written last ends up active even
            // when it matched the deactivation filter: it is switched off and then set back to
            // IsActive = true by the UPDATE. The INSERT uses positional VALUES, so its eighteen
            // values must stay in the table's column order.
            using (SqlCommand cmd = new SqlCommand(insertCertQuery, sqlConnection, sqlTransaction))
            {
                cmd.Parameters.Add("@certificateType", SqlDbType.NVarChar);
                cmd.Parameters["@certificateType"].Value = certificateType;

                cmd.Parameters.Add("@fileName", SqlDbType.NVarChar);
                cmd.Parameters["@fileName"].Value = fileName;

                cmd.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
                cmd.Parameters["@thumbprint"].Value = thumbprint;

                // An empty rootThumbprint becomes NULL, and comparing a thumbprint with NULL is
                // not true, so the batch takes the second deactivation branch. Only the INSERT
                // writes this value; the UPDATE branch does not set a root thumbprint column.
                cmd.Parameters.Add("@rootThumbprint", SqlDbType.NVarChar);
                cmd.Parameters["@rootThumbprint"].Value = !string.IsNullOrEmpty(rootThumbprint) ? rootThumbprint : DBNull.Value;

                cmd.Parameters.Add("@password", SqlDbType.NVarChar);
                // The password is only ever stored in encrypted form.
                cmd.Parameters["@password"].Value = databaseDataProtector.Encrypt(pass);

                cmd.Parameters.Add("@active", SqlDbType.Bit);
                cmd.Parameters["@active"].Value = true;

                // Besides serving as the deactivation value, @inActive also fills the fifteenth
                // position of the INSERT.
                cmd.Parameters.Add("@inActive", SqlDbType.Bit);
                cmd.Parameters["@inActive"].Value = false;

                cmd.Parameters.Add("@uploadedTimeStamp", SqlDbType.DateTimeOffset);
                cmd.Parameters["@uploadedTimeStamp"].Value = DateTimeOffset.UtcNow;

                cmd.Parameters.Add("@expiryDate", SqlDbType.DateTimeOffset);
                // ToUniversalTime treats a notAfter of Kind Unspecified as local time before
                // converting it.
                cmd.Parameters["@expiryDate"].Value = notAfter.ToUniversalTime();

                cmd.Parameters.Add("@label", SqlDbType.NVarChar);
                cmd.Parameters["@label"].Value = label;

                cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
                cmd.Parameters["@protocol"].Value = protocol;

                cmd.Parameters.Add("@component", SqlDbType.NVarChar);
                cmd.Parameters["@component"].Value = extraArgs.Component;

                cmd.Parameters.Add("@deploymentState", SqlDbType.Bit);
                cmd.Parameters["@deploymentState"].Value = true;

                cmd.Parameters.Add("@readyToSwitch", SqlDbType.Bit);
                cmd.Parameters["@readyToSwitch"].Value = false;

                cmd.Parameters.Add("@componentConnectedTo", SqlDbType.NVarChar);
                // A missing ConnectedTo is stored as "Local". The second deactivation branch
                // compares against this same value, so a null input still matches earlier "Local"
                // rows.
                cmd.Parameters["@componentConnectedTo"].Value = extraArgs.ConnectedTo ?? "Local";

                cmd.Parameters.Add("@content", SqlDbType.Binary);
                cmd.Parameters["@content"].Value = databaseDataProtector.Encrypt(certificateBytes);

                cmd.Parameters.Add("@componentId", SqlDbType.NVarChar);
                // With no component id the parameter is NULL. ComponentId = NULL then never
                // matches, so the second branch only deactivates rows whose ComponentId is already
                // NULL.
                cmd.Parameters["@componentId"].Value = !string.IsNullOrEmpty(extraArgs.ComponentId) ? extraArgs.ComponentId : DBNull.Value;

                cmd.Parameters.Add("@linkedRootCertificateThumbprint", SqlDbType.NVarChar);
                // An empty linked root thumbprint is stored as NULL, both on update and on insert.
                cmd.Parameters["@linkedRootCertificateThumbprint"].Value = !string.IsNullOrEmpty(extraArgs.LinkedRootThumbprint) ? extraArgs.LinkedRootThumbprint : DBNull.Value;

                // The affected-row count is discarded, and any SQL error surfaces as an exception
                // from this await.
                await cmd.ExecuteNonQueryAsync();
            }
        }
    }
}
