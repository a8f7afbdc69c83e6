using System;
using System.Reflection;

using Dratavo.Connect.Common.Encryption;
using Serilog;

using ILogger = Serilog.ILogger;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.Encryption;

/// <summary>
/// Service for encrypting/decrypting
/// </summary>
public class EncryptionService : IEncryptionService
{
    #region Constructor & Fields

    /// <summary>
    /// Name under which the wrapped database key is stored; changing it makes Initialize look up a
    /// different row.
    /// </summary>
    private const string DatabaseDataEncryptionKeyName = "MS_DEK";

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Create a new instance of the <see cref="EncryptionService"/> class.
    /// </summary>
    /// <param name="encryptionDatabaseService">Service encapsulating storing of encryption keys in database</param>
    /// <param name="msDbContextFactory">DbContext factory for EF calls in service code rather than handler code</param>
    public EncryptionService(IEncryptionDatabaseService encryptionDatabaseService, IMsDbContextFactory msDbContextFactory)
    {
        EncryptionDatabaseService = encryptionDatabaseService;
        MsDbContextFactory = msDbContextFactory;
    }

    /// <summary>
    /// Initialise the service
    /// </summary>
    public void Initialize()
    {
        // The certificate-based protector both unwraps the database key and serves the config
        // encryption methods, so it is set before anything that can fail below.
        var keyAndConfigProtector = NgEncryptionHelper.GetCertificateBasedAesProtector(MSParameterInfo.EncryptionCertificateFileName, MSParameterInfo.EncryptionKeySecured);
        KeyAndConfigProtector = keyAndConfigProtector;

        var context = MsDbContextFactory.CreateNewApplicationDbContext();

        // Returns null when no key row exists under this name, and Convert.FromBase64String then
        // throws an ArgumentNullException.
        var encryptedDatakeyBase64 = EncryptionDatabaseService.GetSecuredDataEncryptionKey(context, DatabaseDataEncryptionKeyName);

        var encryptedDetakeyBytes = Convert.FromBase64String(encryptedDatakeyBase64);
        // The stored key is itself encrypted with the certificate-based protector and must be
        // decrypted before use.
        var datakeyBytes = KeyAndConfigProtector.Decrypt(encryptedDetakeyBytes);
        // On a failed decrypt, DataProtector stays unset, so the database Encrypt and Decrypt
        // methods fail while the config methods still work.
        if (datakeyBytes == null)
        {
            Log.Error("Failed to decrypt base64 encoded data encryption key from database");
            return;
        }

        // Initialize must run before any database Encrypt, Decrypt or TryDecrypt call, because
        // those calls use DataProtector.
        DataProtector = new NgAESDataProtector("secure database data", datakeyBytes, Log.Wrap());
    }


    #endregion

    #region private properties

    private BaseDataProtector KeyAndConfigProtector { get; set; }

    private BaseDataProtector DataProtector { get; set; }

    private IEncryptionDatabaseService EncryptionDatabaseService { get; }

    private IMsDbContextFactory MsDbContextFactory { get; }

    #endregion


    #region IEncryptionService

    /// <summary>
    /// Encrypt the plain text that is stored in the database
    /// </summary>
    /// <param name="plaintext">plain text</param>
    /// <returns>encrypted text</returns>
    public string Encrypt(string plaintext) => DataProtector.Encrypt(plaintext);

    /// <summary>
    /// Encrypt the bytes that are stored in the database.
    /// </summary>
    /// <param name="plaintext">byte array</param>
    /// <returns>encrypted byte array</returns>
    public byte[] Encrypt(byte[] plaintext) => DataProtector.Encrypt(plaintext);

    /// <summary>
    /// Decrypt the encrypted text
    /// </summary>
    /// <param name="protectedData">encrypted text</param>
    /// <returns>decrypted text</returns>
    public string Decrypt(string protectedData) => DataProtector.Decrypt(protectedData);

    /// <summary>
    /// Try to decrypt the encrypted text
    /// </summary>
    /// <param name="protectedData">encrypted text</param>
    /// <param name="plaintext">decrypted text</param>
    /// <returns>true or false based on success</returns>
    public bool TryDecrypt(string protectedData, out string plaintext) => DataProtector.TryDecrypt(protectedData, out plaintext);

    /// <summary>
    /// Try to decrypt the byte stored in the database
    /// </summary>
    /// <param name="protectedData">encrypted bytes</param>
    /// <param name="plaintext">byte array</param>
    /// <returns>true or false based on success</returns>
    public bool TryDecrypt(byte[] protectedData, out byte[] plaintext) => DataProtector.TryDecrypt(protectedData, out plaintext);

    /// <summary>
    /// Encrypt the plain text that is stored in the config
    /// </summary>
    /// <param name="plaintext">plain text</param>
    /// <returns>encrypted text</returns>
    public string EncryptForConfig(string plaintext) => KeyAndConfigProtector.Encrypt(plaintext);

    /// <summary>
    /// Encrypts the plain bytes that are stored in the config
    /// </summary>
    /// <param name="plainData">plain bytes</param>
    /// <returns>encrypted bytes</returns>
    public byte[] EncryptForConfig(byte[] plainData) => KeyAndConfigProtector.Encrypt(plainData);

    /// <summary>
    /// Decrypt the encrypted text stored in the config
    /// </summary>
    /// <param name="protectedData">encrypted text</param>
    /// <returns>decrypted text</returns>
    public string DecryptFromConfig(string protectedData) => KeyAndConfigProtector.Decrypt(protectedData);

    /// <summary>
    /// Decrypt the encrypted bytes stored in the config
    /// </summary>
    /// <param name="protectedData">encrypted bytes</param>
    /// <returns>decrypted bytes</returns>
    public byte[] DecryptFromConfig(byte[] protectedData) => KeyAndConfigProtector.Decrypt(protectedData);

    /// <summary>
    /// Try to decrypt the encrypted text stored in config
    /// </summary>
    /// <param name="protectedData">encrypted text</param>
    /// <param name="plaintext">decrypted text</param>
    /// <returns>true or false based on success</returns>
    public bool TryDecryptFromConfig(string protectedData, out string plaintext) => KeyAndConfigProtector.TryDecrypt(protectedData, out plaintext);

    #endregion
}
