/*
 * Prepares the local SQLite database at startup. It makes sure an encryption key exists in the
 * credential store, except under a debugger. A database file whose key was lost is backed up and
 * removed. When no file exists at either path, the schema is built from embedded .sql scripts;
 * otherwise a file at the old path is moved to the current one. The upgrade service runs last.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Converters;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Database;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services;

internal sealed class DataBaseManagementService : IDatabaseManagementService
{
    private const string ClassName = "DataBaseManagementService";
    /// <summary>
    /// Folder whose presence, together with a file at OldDatabasePath, decides whether the old
    /// database is moved to DatabasePath.
    /// </summary>
    private readonly string _enterpriseLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DRATAVO", "Surf");
    /// <summary>
    /// Created at startup if absent.
    /// </summary>
    private readonly string _desktopLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Surf");
    private readonly IDatabase _database;
    private readonly ICredentialService _credentialService;
    private readonly ITraceLogger _logger;

    /// <summary>
    /// surf oem build number.
    /// </summary>
    private readonly Version _surfOemBuildNumber = Assembly.GetExecutingAssembly().GetName().Version;
    private readonly ISettingsService _simpleSettingService;

    /// <summary>
    /// The upgrade service.
    /// </summary>
    private readonly IUpgradeService _upgradeService;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataBaseManagementService" /> class.
    /// </summary>
    /// <param name="database">database reference of Database Class.</param>
    /// <param name="credentialService">credential manager reference of Credential Manager.</param>
    /// <param name="logger">logger reference of Logger.</param>
    /// <param name="settingsService">The settings Service.</param>
    /// <param name="upgradeService">The upgrade Service.</param>
    public DataBaseManagementService(
        IDatabase database,
        ICredentialService credentialService,
        ITraceLogger logger,
        ISettingsService settingsService,
        IUpgradeService upgradeService)
    {
        this._database = database ?? throw new ArgumentNullException(nameof(database));
        this._credentialService = credentialService ?? throw new ArgumentNullException(nameof(credentialService));
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this._simpleSettingService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        this._upgradeService = upgradeService ?? throw new ArgumentNullException(nameof(upgradeService));
    }

    /// <inheritdoc cref="IDatabaseManagementService.InitializeDataBase"/>
    public void InitializeDataBase()
    {
        if (!string.IsNullOrEmpty(this._desktopLocation) && !Directory.Exists(this._desktopLocation))
        {
            Directory.CreateDirectory(this._desktopLocation);
        }

        // Under a debugger the key is neither read nor created, so the key-loss cleanup below is
        // skipped too.
        if (!Debugger.IsAttached)
        {
            NetworkCredential credential = this._credentialService.GetCredential("SurfDbEncryptionKey");
            // When no key is stored, a new 10-character random password is saved under
            // "SurfDbEncryptionKey" with user name "Surf" and set as the database's key.
            if (string.IsNullOrWhiteSpace(credential.Password))
            {
                var strRandom = CommonUtils.GenerateRandomPassword(10);
                var secureStr = SecureStringConverter.ToSecureString(strRandom);
                this._credentialService.AddCredential("SurfDbEncryptionKey", "Surf", secureStr);
                this._database.SurfDbEncryptionKey = secureStr;
            }

            // User has deleted the credential manager entry when DB file is present.
            if (File.Exists(this._database.DatabasePath) && string.IsNullOrWhiteSpace(credential.Password))
            {
                this._logger.Debug(string.Format($"{ClassName} {"Old DB is cleared because password is deleted from credential manager."}"));

                // Backing Up old database.
                try
                {
                    var path = this._database.DatabasePath;
                    // For example, a path ending in Surf_UserProfile.db becomes one ending in
                    // Surf_UserProfile_BackUp.db; an existing backup is overwritten.
                    path = path.Replace("Surf_UserProfile.db", "Surf_UserProfile_BackUp.db");
                    // Pooled connections can keep the file open, which would make the copy or
                    // delete fail.
                    SqliteConnection.ClearAllPools();
                    File.Copy(this._database.DatabasePath, path, true);
                    File.Delete(this._database.DatabasePath);
                }
                catch (Exception ex)
                {
                    // A failed backup is only logged, and setup carries on.
                    this._logger.Error(string.Format($"{ClassName} {ex.Message}"));
                }
            }
        }

        // Neither path has a file, including after the deletion above, so the schema is built from
        // scratch.
        if (!File.Exists(this._database.OldDatabasePath) && !File.Exists(this._database.DatabasePath))
        {
            var assembly = Assembly.GetExecutingAssembly();

            // Get all script files that needs to be executed in order
            var files = assembly.GetManifestResourceNames().Where(str => str.EndsWith(".sql")).ToList();

            // Every embedded resource ending in .sql runs in the order GetManifestResourceNames
            // returns it. Each script gets its own connection, opened and disposed for that script
            // alone.
            foreach (var filePath in files)
            {
                using Stream stream = assembly.GetManifestResourceStream(filePath);
                using StreamReader reader = new StreamReader(stream);

                using (var connection = this._database.Connection)
                {
                    var command = reader.ReadToEnd();

                    connection.Open();
                    new SqliteCommand(command, connection).ExecuteReader();
                }
            }

            // Only a freshly built database gets its version recorded here.
            this.AddSurfVersionInDb();
        }
        else if (Directory.Exists(this._enterpriseLocation) && File.Exists(this._database.OldDatabasePath))
        {
            // A failed move is logged as fatal and setup continues.
            try
            {
                File.Move(this._database.OldDatabasePath, this._database.DatabasePath);
            }
            catch (Exception e)
            {
                this._logger.Fatal($"Exception occured while moving db : {e}");
            }
        }

        // Runs on every start, whichever branch was taken above.
        _upgradeService.UpgradeSurfVerison();
    }

    /// <inheritdoc cref="IDatabaseManagementService.AddSurfVersionInDb"/>
    public void AddSurfVersionInDb()
    {
        this._simpleSettingService.SetSettings(SystemSettingsKey.SurfVersionNo.ToString(), this._surfOemBuildNumber.ToString(), string.Empty, false);
        this._logger.Debug(string.Format($"{ClassName} {"Surf Version Added for the first time install."}"));
    }
}
