using System;
using System.IO;
using System.Security;
using Microsoft.Data.Sqlite;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Converters;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Database;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Services;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Providers
{
    /// <summary>
    /// The profile database: %LOCALAPPDATA%\DRATAVO\Surf\Surf_UserProfile.db, encrypted with the key
    /// kept in the credential store. Each call of Connection gives a new (closed) connection that
    /// the caller opens and disposes.
    /// </summary>
    internal sealed class SqLiteDatabase : IDatabase
    {
        private const string EncryptionKeyTarget = "SurfDbEncryptionKey";
        private readonly ICredentialService _credentialService;
        private SecureString _surfDbEncryptionKey;

        public SqLiteDatabase(ICredentialService credentialService)
        {
            _credentialService = credentialService ?? throw new ArgumentNullException(nameof(credentialService));
        }

        /// <summary>
        /// Read from the credential store on first use when no key was set; stays null when the
        /// store has none, and the database is then not encrypted.
        /// </summary>
        public SecureString SurfDbEncryptionKey
        {
            get
            {
                if (_surfDbEncryptionKey == null)
                {
                    var credential = _credentialService.GetCredential(EncryptionKeyTarget);
                    if (!string.IsNullOrWhiteSpace(credential.Password))
                    {
                        _surfDbEncryptionKey = credential.SecurePassword;
                    }
                }

                return _surfDbEncryptionKey;
            }
            set => _surfDbEncryptionKey = value;
        }

        public string DatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DRATAVO", "Surf", DbConstants.UserProfileDbName);

        /// <summary>
        /// Where earlier versions kept the database; it is moved to DatabasePath on start.
        /// </summary>
        public string OldDatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Surf", DbConstants.UserProfileDbName);

        public SqliteConnection Connection
        {
            get
            {
                Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
                var builder = new SqliteConnectionStringBuilder
                {
                    DataSource = DatabasePath,
                    Mode = SqliteOpenMode.ReadWriteCreate,
                    Password = SurfDbEncryptionKey.ToPlainText(),
                };
                return new SqliteConnection(builder.ToString());
            }
        }
    }
}
