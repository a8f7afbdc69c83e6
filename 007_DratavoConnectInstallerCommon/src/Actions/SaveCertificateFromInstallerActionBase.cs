/*
 * Stores an installer-supplied certificate in the ConnectCertificates table inside one
 * transaction. The public entry point exports the certificate as PFX and checks whether its file
 * name is already stored. It then removes inactive rows that point to the current active root, and
 * writes the certificate through either the derived class's long insert (when ExtraArgs is given)
 * or the built-in short insert. Finally it relabels the stored rows. Every helper runs on the same
 * connection and transaction, so a failure in any step rolls all of them back.
 */
using Dratavo.Connect.Common.Certificate;
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common.Certificate.Validation;
using Dratavo.Connect.Common.Encryption;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using Serilog;

namespace Dratavo.Connect.Installer.Common.Actions;

public abstract class SaveCertificateFromInstallerActionBase
{
  /// <summary>
  /// In a static initializer the current method is this base type's static constructor, so derived
  /// classes also log under the base type's name.
  /// </summary>
  protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

  public async Task SaveCertificateFromInstallerAsync(string connectionString, X509Certificate2 certificate,
    string certificateType, string fileName, string pass, string label, string protocol, string rootThumbprint, BaseDataProtector databaseDataProtector, ExtraArgs? extraArgs = null)
  {
    Log.Debug("SaveCertificate certificateType {CertificateType} ::fileName {FileName}", certificateType, fileName);
    using var sqlConnection = new SqlConnection(connectionString);
    await sqlConnection.OpenAsync();

    // Each command below is built with this transaction, because SQL Server rejects commands on a
    // connection that has a pending local transaction unless they enlist in it.
    var sqlTransaction = sqlConnection.BeginTransaction();

    // The PFX is protected with the same password that is later encrypted into the Password
    // column.
    var certificateBytes = certificate.Export(X509ContentType.Pfx, pass);

    try
    {
      // This runs before the insert so that only pre-existing rows count; after the insert the new
      // row would always match its own file name.
      var isFileNameDuplicate = await IsConnectCertificateFileNameDuplicateAsync(sqlConnection, sqlTransaction, fileName);

      await DeleteConnectCertificateAsync(sqlConnection, sqlTransaction, certificateType, protocol);

      if (extraArgs != null)
      {
        // ExtraArgs is a record class, so writing the key length and algorithm here changes the
        // caller's object as well as the values passed to the long insert.
        extraArgs.KeyLengthBits = CertificateValidator.GetKeyLength(certificate, out var keyAlgorithm);
        extraArgs.KeyAlgorithm = keyAlgorithm;
        await InsertCertificateLongAsync(sqlConnection, sqlTransaction, certificate.Thumbprint, certificate.NotAfter, certificateType, fileName, pass, certificateBytes, label, protocol, rootThumbprint, databaseDataProtector, extraArgs);
      }
      else
      {
        await InsertCertificateShortAsync(sqlConnection, sqlTransaction, certificate.Thumbprint, certificate.NotAfter, certificateType, fileName, pass, certificateBytes, label, protocol, rootThumbprint, databaseDataProtector);
      }

      // The lookup matches on thumbprint alone, so if several rows share it (for example under
      // other types or protocols), the first row the reader returns supplies the Id.
      var currentMaxCertificateId = await FetchConnectCertificateIdAsync(sqlConnection, sqlTransaction, certificate.Thumbprint);

      await UpdateConnectCertificateLabelAsync(sqlConnection, sqlTransaction, certificate.Thumbprint, isFileNameDuplicate, currentMaxCertificateId, fileName);

      sqlTransaction.Commit();
    }
    catch (Exception ex)
    {
      Log.Error(ex, "Could not save certificates in db");

      sqlTransaction.Rollback();
      // The original exception reaches only the log; callers receive a plain Exception that
      // carries just its message.
      throw new Exception("Exception: " + ex.Message);
    }
    finally
    {
      // This runs after both commit and rollback, so the transaction and connection are released
      // on either path.
      await sqlTransaction.DisposeAsync();
      await sqlConnection.CloseAsync();
    }
  }

  /// <summary>
  /// Key fields are overwritten by the save method, so values the caller sets in KeyLengthBits and
  /// KeyAlgorithm are not used.
  /// </summary>
  public record ExtraArgs
  {
    public string? Component;
    public string? ComponentId;
    public string? ConnectedTo;

    /// <summary>
    /// required when saving a certificate that was previously linked to another certificate
    /// </summary>
    public string? LinkedRootThumbprint;

    public int KeyLengthBits;
    public CertificateKeyAlgorithm KeyAlgorithm;
  }
  /// <summary>
  /// Implementations receive the open connection and transaction, so their writes commit or roll
  /// back together with the surrounding steps.
  /// </summary>
  protected abstract Task InsertCertificateLongAsync(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string thumbprint, DateTime notAfter, string certificateType,
      string fileName, string pass, byte[] certificateBytes, string label, string protocol, string rootThumbprint, BaseDataProtector databaseDataProtector, ExtraArgs extraArgs);

  protected virtual async Task InsertCertificateShortAsync(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string thumbprint, DateTime notAfter, string certificateType,
      string fileName, string pass, byte[] certificateBytes, string label, string protocol, string rootThumbprint, BaseDataProtector databaseDataProtector)
  {
    // A certificate that is its own root deactivates every active or null-state row of the
    // protocol, whatever its type; otherwise only rows of the same type and protocol are
    // deactivated. When rootThumbprint is NULL, the equality test is unknown and the ELSE branch
    // runs. The row is then updated or inserted, keyed on thumbprint, type and protocol. The
    // update branch leaves RootCertificateThumbprint unchanged.
    var commandText = @"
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
    using var cmd = new SqlCommand(commandText, sqlConnection, sqlTransaction);
    cmd.Parameters.Add("@certificateType", SqlDbType.NVarChar);
    cmd.Parameters["@certificateType"].Value = certificateType;
    cmd.Parameters.Add("@fileName", SqlDbType.NVarChar);
    cmd.Parameters["@fileName"].Value = fileName;
    cmd.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
    cmd.Parameters["@thumbprint"].Value = thumbprint;
    cmd.Parameters.Add("@rootThumbprint", SqlDbType.NVarChar);
    // An empty or null root thumbprint is stored as SQL NULL rather than an empty string.
    cmd.Parameters["@rootThumbprint"].Value = string.IsNullOrEmpty(rootThumbprint) ? DBNull.Value : rootThumbprint;
    cmd.Parameters.Add("@password", SqlDbType.NVarChar);
    cmd.Parameters["@password"].Value = databaseDataProtector.Encrypt(pass);
    cmd.Parameters.Add("@active", SqlDbType.Bit);
    cmd.Parameters["@active"].Value = true;
    cmd.Parameters.Add("@inActive", SqlDbType.Bit);
    cmd.Parameters["@inActive"].Value = false;
    cmd.Parameters.Add("@uploadedTimeStamp", SqlDbType.DateTimeOffset);
    cmd.Parameters["@uploadedTimeStamp"].Value = DateTimeOffset.UtcNow;
    cmd.Parameters.Add("@expiryDate", SqlDbType.DateTimeOffset);
    // A Local-kind NotAfter is shifted by the machine's offset to UTC before it is stored.
    cmd.Parameters["@expiryDate"].Value = notAfter.ToUniversalTime();
    cmd.Parameters.Add("@label", SqlDbType.NVarChar);
    cmd.Parameters["@label"].Value = label;
    cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
    cmd.Parameters["@protocol"].Value = protocol;

    cmd.Parameters.Add("@content", SqlDbType.Binary);
    // The stored content is the encrypted PFX, not the raw export.
    cmd.Parameters["@content"].Value = databaseDataProtector.Encrypt(certificateBytes);
    await cmd.ExecuteNonQueryAsync();
  }

  private async Task<bool> IsConnectCertificateFileNameDuplicateAsync(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string fileName)
  {
    var isDuplicate = false;
    using var cmd = new SqlCommand("SELECT [FileName] FROM [ConnectCertificates] WHERE [FileName] = @fileName", sqlConnection, sqlTransaction);
    cmd.Parameters.Add("@fileName", SqlDbType.NVarChar);
    cmd.Parameters["@fileName"].Value = fileName;

    using var dataReader = await cmd.ExecuteReaderAsync();
    // Any row with this file name counts, including rows of other certificate types or protocols.
    if (dataReader.HasRows)
    {
      isDuplicate = true;
    }

    await dataReader.CloseAsync();
    await dataReader.DisposeAsync();
    return isDuplicate;
  }

  private async Task DeleteConnectCertificateAsync(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string certificateType, string protocol)
  {
    // The subquery takes the first currently active certificate of this type and protocol, and the
    // delete removes inactive rows whose root is that thumbprint. If no active row exists, the
    // subquery yields NULL and nothing is deleted.
    using var cmd = new SqlCommand(@"DELETE FROM [ConnectCertificates]
WHERE [IsActive] = @inActive AND [RootCertificateThumbprint] = (
    SELECT TOP(1) [Thumbprint] FROM [ConnectCertificates]
    WHERE [IsActive] = @active AND [CertificateType] = @certificateType and [Protocol] = @protocol
)", sqlConnection, sqlTransaction);
    cmd.Parameters.Add("@inActive", SqlDbType.Bit);
    cmd.Parameters["@inActive"].Value = false;
    cmd.Parameters.Add("@active", SqlDbType.Bit);
    cmd.Parameters["@active"].Value = true;
    cmd.Parameters.Add("@certificateType", SqlDbType.NVarChar);
    cmd.Parameters["@certificateType"].Value = certificateType;
    cmd.Parameters.Add("@protocol", SqlDbType.NVarChar);
    cmd.Parameters["@protocol"].Value = protocol;

    await cmd.ExecuteNonQueryAsync();
  }

  private async Task<int> FetchConnectCertificateIdAsync(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string thumbprint)
  {
    // A value of 1 is returned when no row matches; if the Id fails to parse, TryParse sets the
    // result to 0.
    var certificateId = 1;
    using var cmd = new SqlCommand("SELECT [Id] FROM [ConnectCertificates] WHERE [Thumbprint] = @thumbprint", sqlConnection, sqlTransaction);
    cmd.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
    cmd.Parameters["@thumbprint"].Value = thumbprint;

    using var dataReader = await cmd.ExecuteReaderAsync();
    if (dataReader.HasRows)
    {
      await dataReader.ReadAsync();
      int.TryParse(dataReader["Id"].ToString(), out certificateId);
    }

    await dataReader.CloseAsync();
    await dataReader.DisposeAsync();
    return certificateId;
  }

  private async Task UpdateConnectCertificateLabelAsync(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string thumbprint, bool isFileNameDuplicate, int currentMaxCertificateId, string fileName)
  {
    using var cmd = new SqlCommand("UPDATE [ConnectCertificates] SET [Label] = @label WHERE [Thumbprint] = @thumbprint", sqlConnection, sqlTransaction);
    cmd.Parameters.Add("@thumbprint", SqlDbType.NVarChar);
    cmd.Parameters["@thumbprint"].Value = thumbprint;

    // For example, if "server.pfx" was already stored and the fetched Id is 42, the label becomes
    // "42 server.pfx"; otherwise it is the bare file name. Either way, it replaces the label
    // written by the insert.
    if (isFileNameDuplicate)
    {
      fileName = $"{currentMaxCertificateId} {fileName}";
    }

    cmd.Parameters.Add("@label", SqlDbType.NVarChar);
    cmd.Parameters["@label"].Value = fileName;

    // This updates every row with this thumbprint, not only the row just inserted or updated.
    await cmd.ExecuteNonQueryAsync();
  }

}
