using System;
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.Common.Encryption
{
	/// <summary>
	/// This is our first step in seeing how EndPoint uses a DataProtector for encryption. That data protector then is used to encrypt any sensitive settings.
	/// We use the database and database user name to produce a unique hash for this client endpoint which then is used to encrypt/decrypt sensitive data in our configuration files.
	/// </summary>
	public static class LsConnectionStringDataProtector
	{
		private static readonly ILogger Log = new LazyLogger(typeof(LsConnectionStringDataProtector));
		//this memory was allocated for the object lifespan and only used to encrypt sensitive configuration values/settings. It is cleaned up when the program exits, after the last usage.
		private static NgAESDataProtector? DataProtector = null;

		/// <summary>
		/// The key is the SHA-256 of the built connection string, so any change to server,
		/// database, user, password or security mode yields a different key and previously
		/// encrypted values no longer decrypt.
		/// </summary>
		public static NgAESDataProtector GetDataProtector(string server, string initialCatalog, string user, string pass,
			bool isIntegratedSecurity)
		{
			var connectionString = new SqlConnectionStringBuilder();
			connectionString.DataSource = server;
			connectionString.InitialCatalog = initialCatalog;
			connectionString.UserID = user;
			connectionString.Password = pass;
			connectionString.IntegratedSecurity = isIntegratedSecurity;

			byte[] connectionStringHash;
			using (var sha256 = System.Security.Cryptography.SHA256.Create())
			{
				connectionStringHash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(connectionString.ConnectionString));
			}

			// Each call replaces the cached protector that the parameterless overload returns.
			DataProtector = new NgAESDataProtector("decrypt configs", connectionStringHash, Log.Wrap());
			return DataProtector;
		}

		public static NgAESDataProtector GetDataProtector(string appsettingsPath)
		{
			var jsonConfig = new JsonConfig(Log.Wrap());
			var encryptionKeySecured = jsonConfig.ExtractSettingFromJsonFile(appsettingsPath, "encryptionKeySecured", "AppSettings");
			var encryptionCertificateFileName = jsonConfig.ExtractSettingFromJsonFile(appsettingsPath, "encryptionCertificateFileName", "AppSettings");

			// The database password in the settings file is itself encrypted, so it is decrypted
			// with the certificate-based protector first.
			var decryptionDataProtector = new NgAESDataProtector("decrypt configs", encryptionKeySecured, encryptionCertificateFileName, Log.Wrap());

			var dbServerName = jsonConfig.ExtractSettingFromJsonFile(appsettingsPath, "dbServerName", "AppSettings");
			var dbName = jsonConfig.ExtractSettingFromJsonFile(appsettingsPath, "dbName", "AppSettings");

			// bool.Parse throws if the setting is missing or not "true" or "false".
			var useWindowsIntegratedSecurity = bool.Parse(jsonConfig.ExtractSettingFromJsonFile(appsettingsPath, "useWindowsIntegratedSecurity", "AppSettings"));
			var dbUserId = jsonConfig.ExtractSettingFromJsonFile(appsettingsPath, "dbUserId", "AppSettings");
			var dbPasswordEncrypted = jsonConfig.ExtractSettingFromJsonFile(appsettingsPath, "dbPasswordSecured", "AppSettings");

			// A failed decryption yields null here, which is passed on as the password.
			var dbPassword = decryptionDataProtector.Decrypt(dbPasswordEncrypted);

			return GetDataProtector(dbServerName, dbName, dbUserId, dbPassword!, useWindowsIntegratedSecurity);
		}

		/// <summary>
		/// Returns only a protector built earlier by one of the other overloads; before that it
		/// throws.
		/// </summary>
		public static NgAESDataProtector GetDataProtector()
		{
			if (DataProtector == null)
				throw new Exception("Ls Data Protector not available");

			return DataProtector;
		}
	}
}
