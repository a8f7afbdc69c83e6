/*
 * Wizard screen where the user picks a SQL Server host and an authentication mode, tests the
 * connection, and has the result saved into InstallerConfigs before moving on. The form exists
 * once and is reached through Instance, whose getter re-runs CustomizeComponent on every access so
 * the title, option checkboxes and prefilled values follow the current SetupMethod. Both the Test
 * and Next buttons go through TestConnection, which runs the basic connection check and then
 * applies backup, restore, update and file-store rules to the returned SqlTestResult. Next also
 * runs ValidateDbConnection, CheckForExistingDbs and, on update, a rule-removal prompt. Outcomes
 * are shown by rewriting lblTestResult's text and colour, and ValidateDbConnection reads that
 * colour back to tell whether a warning was already shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Wizard screen for SQL Server connection settings; the constructor is private, so code
    /// outside the class reaches the form only through Instance.
    /// </summary>
    public class DBSQL : BaseInstallForm
    {
        /// <summary>
        /// Fully qualified because the field's own name, Log, hides the static Serilog class inside
        /// this type; every entry is tagged with this screen's type.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext<DBSQL>();
        /// <summary>
        /// Lazily created single form. It is never reset, so control values typed on one visit are
        /// still there when the screen is shown again.
        /// </summary>
        private static DBSQL instance;

        /// <summary>
        /// During an update these databases may be absent from the server without turning the test
        /// into a warning; TestConnection only logs that they will be created. Any other name in
        /// ConnectDbs.All that is absent is listed in the warning.
        /// </summary>
        private readonly string[] connectDBsThatCanBeMissing =
        [
            ConnectDbs.Dtd,
            ConnectDbs.FileStoreService,
            ConnectDbs.Historical,
            ConnectDbs.Audit,
            ConnectDbs.Installer
        ];

        #region Constructor

        /// <summary>
        /// Sets the starting checkbox states after the designer has run, replacing designer
        /// defaults; for example, the log-backup box starts unchecked even though the designer
        /// checks it.
        /// </summary>
        private DBSQL()
        {
            InitializeComponent();
            StyleButton(this.btnBack, ButtonTypeEnum.BACK);
            StyleButton(this.btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(this.btnNext, ButtonTypeEnum.NEXT);
            StyleButton(this.btnTest, ButtonTypeEnum.OTHER);
            StyleButton(this.btnTestOther, ButtonTypeEnum.OTHER);
            this.cbBackupHistSQLData.Checked = true;
            this.cbBackupLogSQLData.Checked = false;
            this.cbDeleteExistingSQLDataOnInstall.Checked = false;
            // Windows authentication tests connect as the account running the installer, so the
            // label names that account and points to btnTestOther for testing a different one.
            var currentWindowsIdentityService = new CurrentWindowsIdentityService();
            var username = currentWindowsIdentityService.GetUserName();
            this.lblWinAuthInfo.Text = "Current user is " + username + ". Use below to test a different account.";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the form on first use and re-applies CustomizeComponent on every access, so each
        /// visit reflects InstallerConfigs.SetupMethod as it is at that moment rather than when the
        /// form was created.
        /// </summary>
        internal static DBSQL Instance
        {
            get
            {
                instance ??= new DBSQL();
                instance.CustomizeComponent();
                return instance;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the screen to the layout for the current mode. All option boxes are hidden first
        /// and the delete-existing box is unchecked, then the switch reveals only the boxes the
        /// mode uses. Update and backup modes also prefill the server and login from an installed
        /// component's settings. Modes not named in the switch, such as Install or RestoreBackup,
        /// keep every option box hidden. AuthChanged runs last so control positions match the radio
        /// buttons, which prefilling may have changed.
        /// </summary>
        private void CustomizeComponent()
        {
            instance.title.Text = Resources.DBSQL_Title;
            instance.lblTestResult.Text = string.Empty;
            this.cbDeleteExistingSQLDataOnInstall.Visible = false;
            // Unchecking here drops a delete-existing choice made on an earlier visit; the box
            // becomes visible again only through UpdateUiWithTestResultsDbsExist.
            this.cbDeleteExistingSQLDataOnInstall.Checked = false;
            this.cbBackupHistSQLData.Visible = false;
            this.cbBackupLogSQLData.Visible = false;
            this.cbDeleteSQLData.Visible = false;

            switch (InstallerConfigs.SetupMethod)
            {
                case InstallMode.Uninstall:
                    this.cbDeleteSQLData.Visible = true;
                    break;
                case InstallMode.UpdateVersion:
                case InstallMode.UpdateConfig:
                    this.cbBackupHistSQLData.Visible = true;
                    this.cbBackupLogSQLData.Visible = true;
                    this.PrefillFromCurrentInstallation();
                    break;
                case InstallMode.CreateBackup:
                    instance.title.Text = Resources.DBSQL_TitleForBackup;
                    this.PrefillFromCurrentInstallation();
                    break;
            }

            this.AuthChanged();
        }

        /// <summary>
        /// Test button handler. It runs the connection test and, only if that did not fail, the
        /// failover update check. It then writes the outcome to lblTestResult, appends a loopback
        /// warning if needed, and, for fresh installs or SQL restores, reports conflicts with
        /// existing databases. Unlike Next, it saves nothing to InstallerConfigs.
        /// </summary>
        private void BtnTest_Click(object sender, EventArgs e)
        {
            var sqlTestResult = this.TestConnection();

            FailoverPreUpdateCheckResult msFailoverPreUpdateCheckResult = null;
            if (sqlTestResult.Status != SqlTestStatus.ERROR)
            {
                msFailoverPreUpdateCheckResult = this.CheckMsFailoverUpdateScenario();
            }

            Log.Debug("SQL connection test result: {SqlTestResult}", sqlTestResult);

            // A loopback server name is rejected. The message is appended below the main result
            // rather than replacing it.
            var serverNameOk = !URIHelper.IsLoopback(this.txtSqlServer.Text);

            // Order matters here. UpdateUiWithTestResults overwrites the label, so it must run
            // before the server-name line is appended. CheckForExistingDbs may then replace both
            // with its own conflict message.
            this.UpdateUiWithTestResults(sqlTestResult, msFailoverPreUpdateCheckResult);

            this.UpdateUiWithTestResultsServerName(serverNameOk);

            if (sqlTestResult.Status != SqlTestStatus.ERROR && this.NeedToCheckExistingDBs(out var checkAllDbs))
            {
                this.CheckForExistingDbs(sqlTestResult, checkAllDbs);
            }
        }

        /// <summary>
        /// Reads the form inputs, runs the basic connection test, then applies the mode rules to
        /// the result one after another. A later rule can overwrite the Status and Message set by
        /// an earlier one. Only an ERROR from the basic test returns early.
        /// </summary>
        private SqlTestResult TestConnection()
        {
            var isIntegratedSecurity = this.rbWindowsAuth.Checked;
            var sqlServerName = this.txtSqlServer.Text;
            var sqlUsername = this.txtSqlUsername.Text;
            var sqlPassword = this.txtSqlPassword.Text;

            // we can't call the async method since this method is the click handler of the test button
            var result = ThreadSafeGUI.RunSync(() =>
                {
                    // The resource manager's GetString is passed so the service can look up its
                    // message texts by key. The local-install flag is true only for backup
                    // creation and SQL-backup restores.
                    return new
                        ConnectionStringService(null, null).TestBasicConnectionAsync(sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, RequiresSqlServerInstalledLocally(), Resources.ResourceManager.GetString);
                }
            );

            // A failed basic connection skips every mode rule, and the service's message is
            // returned unchanged.
            if (result.Status == SqlTestStatus.ERROR)
            {
                return result;
            }

            // Creating a backup needs the main database to already exist on the target server.
            if (InstallerConfigs.SetupMethod == InstallMode.CreateBackup && !result.CheckDbPresent(ConnectDbs.Main))
            {
                result.Message = Resources.DBSQL_MsDbRequiredForCloneButMissing;
                result.Status = SqlTestStatus.ERROR;
            }

            // A restore that brings no SQL backups works with databases already on the server, so
            // both the main and the file-store databases must be present.
            if (InstallerConfigs.SetupMethod == InstallMode.RestoreBackup && !ClonePackage.Context.IsRestoringSqlBackups(InstallerConfigs.SelectedInstanceToRestore))
            {
                if (!result.CheckDbPresent(ConnectDbs.Main) || !result.CheckDbPresent(ConnectDbs.FileStoreService))
                {
                    result.Message = Resources.DBSQL_MsDbRequiredForCloneButMissing;
                    result.Status = SqlTestStatus.ERROR;
                }
            }

            // Fails when a file store is being installed or updated while the management service
            // is neither being installed nor has its main database on the server.
            if (!this.CheckManagementServicePresentIfRequired(result))
            {
                result.Message = Resources.DBSQL_MsDbRequierdForFsButMissing;
                result.Status = SqlTestStatus.ERROR;
            }

            // When restoring SQL backups, the target server's major version is compared with that
            // of the server the backup came from. A comparison below zero is an ERROR, above zero
            // is a WARNING, and an equal major leaves the status as it is.
            if (InstallerConfigs.SetupMethod == InstallMode.RestoreBackup && ClonePackage.Context.IsRestoringSqlBackups(InstallerConfigs.SelectedInstanceToRestore))
            {
                var backupSqlInfo = ClonePackage.Context.Manifest.SqlInfo;
                Log.Information("SQL Server used in backup version={SqlVersion} edition={SqlEdition}", backupSqlInfo.SqlVersion, backupSqlInfo.SqlEdition);

                ProductVersion backupSqlVersion = new(backupSqlInfo.SqlVersion);
                ProductVersion restoreSqlVersion = new(result.SqlServerVersion);
                int cmp = restoreSqlVersion.CompareMajor(backupSqlVersion);
                if (cmp < 0)
                {
                    result.Status = SqlTestStatus.ERROR;
                    result.Message = string.Format(Resources.DBSQL_DbBackupIncompatible, backupSqlInfo.SqlVersion, restoreSqlVersion);
                }
                else if (cmp > 0)
                {
                    result.Status = SqlTestStatus.WARNING;
                    result.Message = string.Format(Resources.DBSQL_DbBackupMaybeIncompatible, backupSqlInfo.SqlVersion, restoreSqlVersion);
                }
            }

            // Only a fully successful test in update mode is checked for absent databases. If any
            // are missing it is downgraded to WARNING, with each missing name on its own line in
            // ConnectDbs.All order.
            if (result.Status == SqlTestStatus.SUCCESS && InstallerConfigs.SetupMethod.IsUpdate())
            {
                var presentOnServer = result.ExistingDbs.Select(x => x.dbName).ToArray();
                var missingDbConnectDbs = new List<string>();
                foreach (var requiredDb in ConnectDbs.All)
                {
                    if (presentOnServer.Contains(requiredDb))
                    {
                        continue;
                    }

                    if (connectDBsThatCanBeMissing.Contains(requiredDb))
                    {
                        Log.Information("Connect DB {ConnectDb} is missing and will be created during the installation", requiredDb);
                        continue;
                    }

                    missingDbConnectDbs.Add(requiredDb);
                }

                if (missingDbConnectDbs.Any())
                {
                    // String.Format with no arguments just yields the resource text; the missing
                    // names are then appended to it, one per line.
                    var missingMessage = string.Format(CultureInfo.CurrentCulture, Resources.DBSQL_MissingDBs);
                    missingDbConnectDbs.ForEach(x => missingMessage += Environment.NewLine + x);
                    result.Status = SqlTestStatus.WARNING;
                    result.Message = missingMessage;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks through the master database. Any exception from the check becomes false, so
        /// PreloadConfigFromDb simply does nothing.
        /// </summary>
        private bool DbExistsAndOnline(string dbNameForTest)
        {
            try
            {
                return SQLHelperSync.DatabaseExistsAndOnline(this.GetConnectionString("master"), dbNameForTest);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Works out how an update treats the management service and which cluster and instance
        /// host names apply. When not updating, or when that service is not being installed, it
        /// succeeds with NoMsUpdate. Missing server or SQL credentials, or an undetectable
        /// scenario, give Invalid. Unless names are read from the database, the values already in
        /// InstallerConfigs are used. A SqlException while reading the names keeps the scenario but
        /// marks the check as failed, which blocks Next.
        /// </summary>
        private FailoverPreUpdateCheckResult CheckMsFailoverUpdateScenario()
        {
            var msConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];
            if (!InstallerConfigs.SetupMethod.IsUpdate() || !msConfig.Install)
            {
                return new FailoverPreUpdateCheckResult(true, MsUpdateScenario.NoMsUpdate, InstallerConfigs.ClusterHostName, InstallerConfigs.InstanceHostName);
            }

            // These input checks match GetConnectionString's, so no scenario detection is tried
            // with incomplete inputs.
            if (string.IsNullOrEmpty(this.txtSqlServer.Text))
            {
                return new FailoverPreUpdateCheckResult(false, MsUpdateScenario.Invalid, InstallerConfigs.ClusterHostName, InstallerConfigs.InstanceHostName);
            }

            if (this.rbSQLAuth.Checked && (string.IsNullOrEmpty(this.txtSqlUsername.Text) || string.IsNullOrEmpty(this.txtSqlPassword.Text)))
            {
                return new FailoverPreUpdateCheckResult(false, MsUpdateScenario.Invalid, InstallerConfigs.ClusterHostName, InstallerConfigs.InstanceHostName);
            }

            var connectionString = this.BuildMsConnectionStringFromInputs();

            // Check that we can determine the update scenario from the incoming Installer Configuration
            var scenario = MsClusterizationHelpers.DetectMsUpdateScenario(InstallerConfigs, connectionString, InstallerVersion);
            if (scenario == MsUpdateScenario.Invalid)
            {
                return new FailoverPreUpdateCheckResult(false, MsUpdateScenario.Invalid, InstallerConfigs.ClusterHostName, InstallerConfigs.InstanceHostName);
            }

            // Check we have or can retrieve cluster name
            try
            {
                var (clusterFqdn, instanceFqdn) = this.GetMsFqdnInfo(connectionString);
                return new FailoverPreUpdateCheckResult(true, scenario, clusterFqdn, instanceFqdn);
            }
            catch (SqlException ex)
            {
                Log.Error(ex, "Failed to get fqdn for failover instance");
                return new FailoverPreUpdateCheckResult(false, scenario, InstallerConfigs.ClusterHostName, InstallerConfigs.InstanceHostName);
            }
        }

        /// <summary>
        /// Builds a connection string to the main database from the current form inputs and keeps
        /// only the tuple's first item. It does not check for empty inputs itself.
        /// </summary>
        private string BuildMsConnectionStringFromInputs()
        {
            bool isIntegratedSecurity = this.rbWindowsAuth.Checked;
            var sqlServerName = this.txtSqlServer.Text;
            var sqlUsername = this.txtSqlUsername.Text;
            var sqlPassword = this.txtSqlPassword.Text;

            return SQLHelper.BuildSQLConnectionStringLegacy(isIntegratedSecurity, sqlServerName, ConnectDbs.Main, sqlUsername, sqlPassword).Item1;
        }

        /// <summary>
        /// Reads both host names from the main database. The cluster name comes from product
        /// information; the instance name comes from the component id chosen by
        /// MsClusterizationHelpers, which receives forceAccess. Database errors propagate to the
        /// caller.
        /// </summary>
        private (string ClusterFqdn, string InstanceFqdn) GetMsFqdnInfo(string connectionString, bool forceAccess = false)
        {
            var profileId = SQLHelperSync.QueryProductInformationFqdn(connectionString);
            var componentId = MsClusterizationHelpers.GetMsComponentId(InstallerConfigs, forceAccess);
            var instanceFqdn = SQLHelperSync.GetHostNameForComponent(connectionString, componentId);

            return (clusterFqdn: profileId, instanceFqdn: instanceFqdn);
        }

        /// <summary>
        /// Returns null when the server is empty, or when SQL authentication is selected and either
        /// the username or the password is empty. Otherwise it builds a connection string for
        /// initialDb.
        /// </summary>
        private string GetConnectionString(string initialDb)
        {
            var isIntegratedSecurity = this.rbWindowsAuth.Checked;
            var sqlServerName = this.txtSqlServer.Text;
            var sqlUsername = this.txtSqlUsername.Text;
            var sqlPassword = this.txtSqlPassword.Text;

            if (string.IsNullOrEmpty(sqlServerName))
            {
                return null;
            }

            if (this.rbSQLAuth.Checked && (string.IsNullOrEmpty(sqlUsername) || string.IsNullOrEmpty(sqlPassword)))
            {
                return null;
            }

            return SQLHelper.BuildSQLConnectionStringLegacy(isIntegratedSecurity, sqlServerName, initialDb, sqlUsername, sqlPassword).Item1;
        }

        /// <summary>
        /// True unless a fresh install or an update includes the file store while the management
        /// service is not being installed and its main database is not on the server. Example: file
        /// store selected, management service not selected, main database absent gives false;
        /// installing the management service instead gives true.
        /// </summary>
        private bool CheckManagementServicePresentIfRequired(SqlTestResult testResult)
        {
            var fileStore = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
            var mgmtServer = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];

            var installFresh = InstallerConfigs.SetupMethod == InstallMode.Install || InstallerConfigs.SetupMethod.IsUpdate();

            return !(installFresh && fileStore.Install) || mgmtServer.Install || testResult.CheckDbPresent(ConnectDbs.Main);
        }

        /// <summary>
        /// Runs only when the file-store database exists and is online. It then passes that
        /// database's connection string first to the settings fetch and then to the instance-name
        /// fetch.
        /// </summary>
        private void PreloadConfigFromDb()
        {
            if (this.DbExistsAndOnline("DratavoConnectFileStoreService"))
            {
                var connStr = this.GetConnectionString("DratavoConnectFileStoreService");

                this.FetchAndApplyFileStoreSettingsFromDbIfRequired(connStr);
                this.FetchAndApplyFileStoreInstanceFqdn(connStr);
            }
        }

        /// <summary>
        /// Chooses the heading and colour in this order: connection error, then a failed failover
        /// check, then success, and otherwise warning. The test's own message always follows on a
        /// new line. A null failover result skips the second branch.
        /// </summary>
        private void UpdateUiWithTestResults(SqlTestResult sqlTestResult, FailoverPreUpdateCheckResult msFailoverPreUpdateCheckResult = null)
        {

            string message;
            Color textColor;

            if (sqlTestResult.Status == SqlTestStatus.ERROR)
            {
                message = Resources.Common_ConnectFailed;
                textColor = ColorError;
            }
            else if (msFailoverPreUpdateCheckResult != null && !msFailoverPreUpdateCheckResult.Success)
            {
                message = Resources.DBSQL_InvalidFailoverUpdateScenario;
                textColor = ColorError;
            }
            else if (sqlTestResult.Status == SqlTestStatus.SUCCESS)
            {
                message = Resources.Common_ConnectSuccess;
                textColor = ColorSuccess;
            }
            else
            {
                message = Resources.Common_ConnectWarning;
                textColor = ColorWarning;
            }

            message += Environment.NewLine;
            message += sqlTestResult.Message;

            this.lblTestResult.Text = message;
            this.lblTestResult.ForeColor = textColor;
        }

        /// <summary>
        /// When the name is valid, the label is left untouched. Otherwise the loopback error is
        /// appended and the whole label turns to the error colour.
        /// </summary>
        private void UpdateUiWithTestResultsServerName(bool serverNameOk)
        {
            if (serverNameOk)
            {
                return;
            }

            var message = this.lblTestResult.Text + Environment.NewLine + Resources.Common_NoLoopBack_Error;
            var textColor = ColorError;

            this.lblTestResult.Text = message;
            this.lblTestResult.ForeColor = textColor;
        }

        /// <summary>
        /// Shows the delete-existing checkbox so the user can allow overwriting. When the
        /// file-store database is among the conflicts, the message also says that database will not
        /// be removed, joined with ". ".
        /// </summary>
        private void UpdateUiWithTestResultsDbsExist(bool conflictingFs)
        {
            this.cbDeleteExistingSQLDataOnInstall.Visible = true;

            var message = Resources.DBSQL_DbsAlreadyExist;
            if (conflictingFs)
            {
                message = string.Join(". ", [message, Resources.DBSQL_FileStoreDbWontBeRemoved]);
            }

            var textColor = ColorError;

            this.lblTestResult.Text = message;
            this.lblTestResult.ForeColor = textColor;
        }

        private void UpdateUIMsDbNotPresent()
        {
            var message = Resources.DBSQL_MsDbRequierdForFsButMissing;
            var textColor = ColorError;

            this.lblTestResult.Text = message;
            this.lblTestResult.ForeColor = textColor;
        }

        private void RbWindowsAuth_CheckedChanged(object sender, EventArgs e)
        {
            this.AuthChanged();
        }

        private void RbSQLAuth_CheckedChanged(object sender, EventArgs e)
        {
            this.AuthChanged();
        }

        /// <summary>
        /// Places the credential controls at fixed pixel offsets below the Windows-auth radio
        /// button, aligned with the server box. Example: with the radio at y=100, SQL auth puts the
        /// username box at 155, the password box at 220 and the test button at 260. Windows auth
        /// instead shows the current-user note and the other-account button and hides the login
        /// fields. The credential boxes' enabled state follows cbDeleteSQLData.
        /// </summary>
        private void AuthChanged()
        {
            this.txtSqlUsername.Enabled = this.cbDeleteSQLData.Checked;
            this.txtSqlPassword.Enabled = this.cbDeleteSQLData.Checked;

            var yAuthOption = this.rbWindowsAuth.Location.Y;
            var xServer = this.txtSqlServer.Location.X;

            if (this.rbWindowsAuth.Checked)
            {
                this.btnTest.Location = new Point(xServer, yAuthOption + 30);

                //instructions for choosing remote user mssql accounts
                this.lblWinAuthInfo.Visible = true;
                this.lblWinAuthInfo.Location = new Point(xServer, yAuthOption + 120);

                this.btnTestOther.Visible = true;
                this.btnTestOther.Location = new Point(xServer, yAuthOption + 150);

                this.lblUsername.Visible = false;
                this.lblPassword.Visible = false;
                this.txtSqlUsername.Visible = false;
                this.txtSqlPassword.Visible = false;
            }
            else
            {
                this.lblUsername.Location = new Point(xServer, yAuthOption + 30);
                this.txtSqlUsername.Location = new Point(xServer, yAuthOption + 55);
                this.lblPassword.Location = new Point(xServer, yAuthOption + 95);
                this.txtSqlPassword.Location = new Point(xServer, yAuthOption + 120);
                this.btnTest.Location = new Point(xServer, yAuthOption + 160);

                this.lblWinAuthInfo.Visible = false;
                this.lblUsername.Visible = true;
                this.lblPassword.Visible = true;
                this.lblUsername.Text = "Sql username";
                this.lblPassword.Text = "Sql password";
                this.txtSqlUsername.Visible = true;
                this.txtSqlPassword.Visible = true;
                this.btnTestOther.Visible = false;
            }
        }

        /// <summary>
        /// Ties the connection inputs to the delete-data box, which only uninstall mode shows.
        /// Unchecking clears the server, username and password and disables every input and the
        /// test button. Checking re-enables them, with the credential boxes enabled only under SQL
        /// authentication.
        /// </summary>
        private void CbDeleteSQLData_CheckedChanged(object sender, EventArgs e)
        {
            var checkbox = sender as CheckBox;

            if (checkbox.Checked)
            {
                this.txtSqlPassword.Enabled = this.rbSQLAuth.Checked;
                this.txtSqlServer.Enabled = true;
                this.txtSqlUsername.Enabled = this.rbSQLAuth.Checked;
                this.btnTest.Enabled = true;
                this.rbSQLAuth.Enabled = true;
                this.rbWindowsAuth.Enabled = true;
            }
            else
            {
                this.txtSqlPassword.Enabled = false;
                this.txtSqlPassword.Text = string.Empty;
                this.txtSqlServer.Enabled = false;
                this.txtSqlServer.Text = string.Empty;
                this.txtSqlUsername.Enabled = false;
                this.txtSqlUsername.Text = string.Empty;
                this.btnTest.Enabled = false;
                this.rbSQLAuth.Enabled = false;
                this.rbWindowsAuth.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on Next and returns whether navigation may go ahead. It records the uninstall and
        /// update backup choices, validates the connection, checks for conflicting databases where
        /// needed, and on update asks before rules of one type are removed. When it returns false,
        /// the user stays on the screen with a message in the label or a dialog.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            // Reset first so that a failed validation does not leave behind values from an earlier
            // successful Next.
            DatabaseAlreadyDefined = false;
            CanDoFsCleanup = false;
            InstallerConfigs.SQLDeleteOnUninstall = false;

            var setupMethod = InstallerConfigs.SetupMethod;
            if (setupMethod == InstallMode.Uninstall)
            {
                InstallerConfigs.SQLDeleteOnUninstall = this.cbDeleteSQLData.Checked;
                // Keeping the SQL data on uninstall needs explicit confirmation. Agreeing also
                // turns off removal of stored file-store files.
                if (!InstallerConfigs.SQLDeleteOnUninstall)
                {
                    var suresult = MessageBox.Show(Resources.Uninstall_Skip_Db_Warning_Text,
                        Resources.Uninstall_Skip_Db_Warning_Caption,
                        MessageBoxButtons.YesNo);
                    if (suresult != DialogResult.Yes)
                    {
                        return false;
                    }
                    else
                    {
                        InstallerConfigs.RemoveFsStoredFilesIfPossible = false;
                    }
                }

            }

            // The history box drives all six SQLBackup...OnUpdate flags other than logs at once;
            // logs follow their own box.
            if (setupMethod.IsUpdate())
            {
                InstallerConfigs.SQLBackupLogsOnUpdate = instance.cbBackupLogSQLData.Checked;
                var backupHist = instance.cbBackupHistSQLData.Checked;
                InstallerConfigs.SQLBackupOnUpdate = backupHist;
                InstallerConfigs.SQLBackupHistoryOnUpdate = backupHist;
                InstallerConfigs.SQLBackupDtdOnUpdate = backupHist;
                InstallerConfigs.SQLBackupFsOnUpdate = backupHist;
                InstallerConfigs.SQLBackupAuditOnUpdate = backupHist;
                InstallerConfigs.SQLBackupInstallerOnUpdate = backupHist;
            }

            var (okToContinue, sqlTestResult) = this.ValidateDbConnection();
            if (!okToContinue)
            {
                return false;
            }

            // For fresh installs with the management service, and for SQL-backup restores, the
            // delete-existing choice is saved and the conflict check decides the result. In those
            // modes the update check below is never reached.
            if (okToContinue && this.NeedToCheckExistingDBs(out var checkAllDbs))
            {
                InstallerConfigs.SQLDeleteExistingOnInstall = this.cbDeleteExistingSQLDataOnInstall.Checked;
                return this.CheckForExistingDbs(sqlTestResult, checkAllDbs);
            }

            // On update, queries the main database for rules of type 1. If any exist, the user is
            // shown up to five names, with inactive ones marked, and asked to confirm their
            // removal.
            if (setupMethod.IsUpdate())
            {
                const int GroupConditionalRuleType = 1;
                var conn = BuildMsConnectionStringFromInputs();
                var sql = $"SELECT ID, NAME, ISACTIVE FROM RULES WHERE RuleType = {GroupConditionalRuleType}";
                var rulesTable = SQLHelperSync.ExecQueryDataTable(conn, sql);
                if (rulesTable.Rows.Count > 0)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine($"Your Connect instance has {rulesTable.Rows.Count} Group Conditional Rule(s), which will be discontinued starting in DRATAVO Connect 2026.0.");
                    sb.AppendLine();
                    sb.AppendLine("Your Group Conditional Rules are listed below.");
                    sb.AppendLine("If you proceed with this upgrade, these rules will be deleted.");
                    sb.AppendLine();
                    sb.AppendLine("If you wish, you can pause this upgrade to view and convert your rule within your Connect instance.");
                    sb.AppendLine();
                    sb.AppendLine("Click 'Yes' to proceed with the update which will remove these rules.");
                    sb.AppendLine();
                    sb.AppendLine("If you are still unsure, feel free to contact your Connect administrator.");
                    sb.AppendLine();
                    sb.AppendLine();

                    // Counts down after each printed row, and the loop stops at 0, so at most five
                    // names appear. With 7 rules, five names print, the counter ends at 0 and 7 >
                    // 5 adds "..."; with exactly 5 the counter is also 0 but nothing is hidden, so
                    // no ellipsis.
                    var showRemainingRules = 5;
                    foreach (DataRow row in rulesTable.Rows)
                    {
                        var name = row["name"].ToString();
                        var isActive = Convert.ToBoolean(row["IsActive"]);
                        sb.Append($"      {name}");
                        if (!isActive)
                        {
                            sb.Append(" (inactive)");
                        }

                        sb.AppendLine();
                        if (--showRemainingRules <= 0)
                        {
                            break;
                        }
                    }

                    if (showRemainingRules == 0 && rulesTable.Rows.Count > 5)
                    {
                        sb.AppendLine("      ...");
                    }

                    // Answering No keeps the user on this screen, and nothing is saved past this
                    // point.
                    if (MessageBox.Show(sb.ToString(), "Group Conditional Rules will be removed", MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether a SQL connection is needed, tests it, and on acceptance saves connection
        /// and failover details into InstallerConfigs. When no connection is needed it returns
        /// (true, null), so callers must cope with a null result. Acceptance needs either a clean
        /// success with a successful failover check and a non-loopback server, or a warning that
        /// the label already showed before this Next.
        /// </summary>
        private (bool okToContinue, SqlTestResult sqlTestResult) ValidateDbConnection()
        {
            var isSqlServerConnectionNeeded = InstallerConfigs.IsSqlServerConnectionNeeded();
            if (!isSqlServerConnectionNeeded)
            {
                // Operator precedence groups this as CreateBackup, or else RestoreBackup together
                // with restoring SQL backups.
                isSqlServerConnectionNeeded = InstallerConfigs.SetupMethod == InstallMode.CreateBackup || InstallerConfigs.SetupMethod == InstallMode.RestoreBackup && ClonePackage.Context.IsRestoringSqlBackups(InstallerConfigs.SelectedInstanceToRestore);
            }

            if (isSqlServerConnectionNeeded)
            {
                var sqlTestResult = this.TestConnection();

                // Say we don't know return result (DB connection is invalid anyway).
                FailoverPreUpdateCheckResult msFailoverPreUpdateCheckResult = null;
                if (sqlTestResult.Status != SqlTestStatus.ERROR)
                {
                    // Settings are preloaded from the file-store database before the failover
                    // check. Host names for the file store are extracted only when the main
                    // database exists.
                    this.PreloadConfigFromDb();
                    msFailoverPreUpdateCheckResult = this.CheckMsFailoverUpdateScenario();

                    // The failover result cannot be null here, because
                    // CheckMsFailoverUpdateScenario returns a new result on every path.
                    if (sqlTestResult.CheckDbPresent(ConnectDbs.Main))
                    {
                        this.ExtractMsClusterAndInstanceFqdnForFs(msFailoverPreUpdateCheckResult.Scenario);
                    }
                }

                Log.Debug("SQL connection test result: {SqlTestResult}", sqlTestResult);

                var sqlTestHadWarning = false;
                if (this.lblTestResult.Text.Length > 0 && this.lblTestResult.ForeColor == ColorWarning)
                {
                    // There is already a warning displayed from the sqltest and forecolor will be white after clicking next
                    // So detect warning using forecolor before clicking next and is text non-empty
                    sqlTestHadWarning = true;
                }

                var serverNameOk = !URIHelper.IsLoopback(this.txtSqlServer.Text);
                // Example: the first Next with a WARNING result fails this test because the label
                // does not yet show the warning colour. The rejection path then paints the
                // warning, so a second Next with the same result is accepted.
                if ((serverNameOk && msFailoverPreUpdateCheckResult != null && msFailoverPreUpdateCheckResult.Success &&
                     sqlTestResult.Status == SqlTestStatus.SUCCESS)
                    || (sqlTestResult.Status == SqlTestStatus.WARNING && sqlTestHadWarning))

                {
                    // save connection info

                    // need this to create the connection string for "master" db
                    InstallerConfigs.SQLIntegratedSecurity = sqlTestResult.IsIntegratedSecurity;
                    InstallerConfigs.SQLServerHost = sqlTestResult.Server;
                    InstallerConfigs.SQLUsername = sqlTestResult.Username;
                    InstallerConfigs.SQLPassword = sqlTestResult.Password;

                    if (msFailoverPreUpdateCheckResult != null)
                    {
                        // This value is required for MS and FS installers and used for NewProvision
                        InstallerConfigs.MsUpdateScenario = msFailoverPreUpdateCheckResult.Scenario;
                        if (msFailoverPreUpdateCheckResult.Scenario != MsUpdateScenario.NoMsUpdate)
                        {
                            // This value is required for MS and FS installers and used for Failover
                            InstallerConfigs.ClusterHostName = msFailoverPreUpdateCheckResult.Fqdn?.Trim();
                            InstallerConfigs.InstanceHostName = msFailoverPreUpdateCheckResult.InstanceHostName?.Trim();
                        }
                    }

                    // When restoring the management service onto a server that already holds the
                    // main database, the cluster host name is read from that database. This
                    // overrides any name set from the failover check above.
                    if (InstallerConfigs.SetupMethod == InstallMode.RestoreBackup
                        && ClonePackage.Context.IsRestoringMs(InstallerConfigs.SelectedInstanceToRestore)
                        && sqlTestResult.CheckDbPresent(ConnectDbs.Main))
                    {
                        var msConnectionString = SQLHelper.BuildSQLConnectionStringLegacy(
                            sqlTestResult.IsIntegratedSecurity,
                            sqlTestResult.Server,
                            ConnectDbs.Main,
                            sqlTestResult.Username,
                            sqlTestResult.Password);

                        InstallerConfigs.ClusterHostName = SQLHelperSync.QueryProductInformationFqdn(msConnectionString.Item1);
                    }

                    // Marks the connection as validated and records whether this uninstall removes
                    // the last file-store instance.
                    DatabaseAlreadyDefined = true;
                    CanDoFsCleanup = this.IsUninstallingLastFs(sqlTestResult);

                    return (true, sqlTestResult);
                }

                // Rejected results are redrawn in the label, which is what lets a repeated Next
                // accept a warning.
                this.UpdateUiWithTestResults(sqlTestResult, msFailoverPreUpdateCheckResult);

                this.UpdateUiWithTestResultsServerName(serverNameOk);

                return (false, sqlTestResult);
            }

            // No test was needed, but if any component still uses SQL settings, the form values
            // are saved without being tested.
            if (InstallerConfigs.IsSqlServerConnectionNeededAny())
            {
                InstallerConfigs.SQLIntegratedSecurity = this.rbWindowsAuth.Checked;
                InstallerConfigs.SQLServerHost = this.txtSqlServer.Text;
                InstallerConfigs.SQLUsername = this.txtSqlUsername.Text;
                InstallerConfigs.SQLPassword = this.txtSqlPassword.Text;
            }

            return (true, null);
        }

        /// <summary>
        /// Acts only for NoMsUpdate outside restore mode. It reads the host names from the main
        /// database with forced access and copies only non-empty values into InstallerConfigs. Any
        /// exception is logged and ignored, leaving the earlier names in place.
        /// </summary>
        private void ExtractMsClusterAndInstanceFqdnForFs(MsUpdateScenario scenario)
        {
            if (scenario != MsUpdateScenario.NoMsUpdate || InstallerConfigs.SetupMethod == InstallMode.RestoreBackup)
            {
                return;
            }

            try
            {
                var connectionString = this.BuildMsConnectionStringFromInputs();
                var (clusterFqdn, instanceFqdn) = this.GetMsFqdnInfo(connectionString, true);

                Log.Information("Retrieved MS FQDNs from DB: Cluster {ClusterFqdn} ; Instance {InstanceFqdn}", clusterFqdn, instanceFqdn);

                if (!string.IsNullOrEmpty(clusterFqdn))
                {
                    InstallerConfigs.ClusterHostName = clusterFqdn;
                }

                if (!string.IsNullOrEmpty(instanceFqdn))
                {
                    InstallerConfigs.InstanceHostName = instanceFqdn;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to extract cluster and instance FQDN");
                Log.Information("Can't pre-populate cluster and instance FQDN for FS");
            }
        }

        /// <summary>
        /// True only when uninstalling with the file-store component selected, the file-store
        /// database present, and a count of exactly one file-store instance in it. A count of 0, or
        /// of 2 or more, returns false.
        /// </summary>
        private bool IsUninstallingLastFs(SqlTestResult sqlTestResult)
        {
            if (InstallerConfigs.SetupMethod != InstallMode.Uninstall)
            {
                return false;
            }

            if (!InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS].Install)
            {
                return false;
            }

            if (!sqlTestResult.ExistingDbs.Any(x => x.dbName == "DratavoConnectFileStoreService"))
            {
                return false;
            }

            var (connectionString, _) = SQLHelper.BuildSQLConnectionStringLegacy(
                sqlTestResult.IsIntegratedSecurity,
                sqlTestResult.Server,
                ConnectDbs.FileStoreService,
                sqlTestResult.Username,
                sqlTestResult.Password);

            var countFs = SQLHelperSync.CountFsInstances(connectionString);
            return countFs == 1;

        }

        /// <summary>
        /// Compares the databases that could clash with those already on the server. The
        /// selected-services filter is passed with the condition !checkAllDbs, and the mapped
        /// database names are kept. Returns true when no database is relevant, when there is no
        /// conflict, when the only conflict is the file-store database, or when delete-existing is
        /// ticked. A null test result returns false unless no database was relevant.
        /// </summary>
        private bool CheckForExistingDbs(SqlTestResult sqlTestResult, bool checkAllDbs)
        {
            var servicesToBeCreated = InstallerConfigs.ServiceConfigs
                .Where(x => x.Value.Install)
                .Select(x => x.Key)
                .ToList();

            var dbsMayExist = ConnectDbs.DbServiceMap
                .ConditionalWhere(!checkAllDbs, x => servicesToBeCreated.Contains(x.Value))
                .Select(x => x.Key)
                .ToArray();

            if (!dbsMayExist.Any())
            {
                Log.Information("None of the services selected for installation requires a DB. Skipping checks");
                return true;
            }

            if (sqlTestResult == null)
            {
                Log.Error("Can't check for existing Connect DBs as SQL Connection test failed");
                return false;
            }
            // we need to check if the db is there (results will be non-empty)
            var dbsExist = sqlTestResult.ExistingDbs.Select(x => x.dbName);
            var dbsConflicting = dbsMayExist.Intersect(dbsExist).ToList();

            if (dbsConflicting.Count == 0) //there aren't any
            {
                return true;
            }

            // in the special case where the ONLY present Connect DB (if any) is the DratavoConnectFileStoreService,
            // and that we want to install it:
            // exit the function and let main installer decide what to do with it later
            if (dbsConflicting.SequenceEqual([ConnectDbs.FileStoreService]))
            {
                return true;
            }

            // we have more than just a filestore -> we stop the install process and display warning
            if (!this.cbDeleteExistingSQLDataOnInstall.Checked)
            {
                this.UpdateUiWithTestResultsDbsExist(dbsConflicting.Contains(ConnectDbs.FileStoreService));
                Log.Information("Can't proceed with installation as one of the DBs already exists and user chose to not erase the data");
                return false;
            }

            return true;
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        /// <summary>
        /// Navigation advances only when validation passes; otherwise the screen stays put, showing
        /// its message.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (this.ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The form has no border, so mouse events are passed to the drag helpers to let the user
        /// move it by dragging.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            MouseDownDrag(sender, e);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            MouseMoveDrag(sender, e);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            MouseUpDrag(sender, e);
        }

        /// <summary>
        /// Clears any earlier result on every edit, so a result never describes a different server,
        /// and flags loopback names at once. Because the warning colour is cleared, a warning for
        /// the new name must be shown again before Next can accept it.
        /// </summary>
        private void txtSqlServer_TextChanged(object sender, EventArgs e)
        {
            this.lblTestResult.Text = "";
            if (URIHelper.IsLoopback(this.txtSqlServer.Text))
            {
                this.lblTestResult.Text = Resources.Common_NoLoopBack_Error;
                this.lblTestResult.ForeColor = ColorError;
            }
        }

        /// <summary>
        /// Existing databases matter for a fresh install that includes the management service and
        /// for restores of SQL backups. checkAllDbs is set only for the restore case, and updates
        /// and uninstalls return false.
        /// </summary>
        private bool NeedToCheckExistingDBs(out bool checkAllDbs)
        {
            var createMS = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;

            var doFreshInstall = InstallerConfigs.SetupMethod == InstallMode.Install && createMS;
            var doRestore = InstallerConfigs.SetupMethod == InstallMode.RestoreBackup && ClonePackage.Context.IsRestoringSqlBackups(InstallerConfigs.SelectedInstanceToRestore);

            checkAllDbs = doRestore;
            return doFreshInstall || doRestore;
        }

        /// <summary>
        /// Prefers the management service's settings and falls back to the file store's. If neither
        /// was installed before, the fields keep their current values.
        /// </summary>
        private void PrefillFromCurrentInstallation()
        {
            if (PreviouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTMS.ToString()))
            {
                this.PrefillFromComponent(ServiceNamesEnum.SOTICONNECTMS, "dbServerName", "useWindowsIntegratedSecurity", "dbUserId");
            }
            else if (PreviouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTFSS.ToString()))
            {
                this.PrefillFromComponent(ServiceNamesEnum.SOTICONNECTFSS, "dbServerName", "useWindowsIntegratedSecurity", "dbUserId");
            }
        }

        /// <summary>
        /// Reads the server, the integrated-security flag and, for SQL auth, the user id from the
        /// AppSettings section of the component's JSON config; the password is never prefilled.
        /// Setting the text and the radio fires TextChanged and CheckedChanged. Any failure, such
        /// as a flag bool.Parse rejects, is logged as a warning and keeps fields already set, so
        /// the server name survives a bad flag.
        /// </summary>
        private void PrefillFromComponent(ServiceNamesEnum service, string serverAddressSetting, string useWindowsIntegratedSecuritySetting, string dbUserIdSetting)
        {
            try
            {

                var appConfigFileReadOnly = Paths.GetPathForAppConfigJson(InstallerConfigs.ServiceConfigs[service].AppSettingsDestinationPath);
                var jsonManutils = new JsonConfig(Log.Wrap());
                this.txtSqlServer.Text = jsonManutils.ExtractSettingFromJsonFile(appConfigFileReadOnly, serverAddressSetting, "AppSettings");
                this.rbWindowsAuth.Checked = bool.Parse(jsonManutils.ExtractSettingFromJsonFile(appConfigFileReadOnly, useWindowsIntegratedSecuritySetting, "AppSettings"));

                if (!this.rbWindowsAuth.Checked)
                {
                    this.txtSqlUsername.Text = jsonManutils.ExtractSettingFromJsonFile(appConfigFileReadOnly, dbUserIdSetting, "AppSettings");
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Cannot prefill SQL information: {ExMessage}", ex.Message);
            }
        }

        /// <summary>
        /// True for backup creation, and for restores of SQL backups when ClonePackage.Context is
        /// not null.
        /// </summary>
        private bool RequiresSqlServerInstalledLocally()
        {
            var backup = InstallerConfigs.SetupMethod == InstallMode.CreateBackup;
            var restoreFromDump = InstallerConfigs.SetupMethod == InstallMode.RestoreBackup && ClonePackage.Context != null && ClonePackage.Context.IsRestoringSqlBackups(InstallerConfigs.SelectedInstanceToRestore);
            var requiresSqlServerInstalledLocally = backup || restoreFromDump;
            return requiresSqlServerInstalledLocally;
        }

        /// <summary>
        /// Opens the alternate-account test screen only when the server name is not blank. The name
        /// is handed over through a static field on DBSQLTestUser before navigating.
        /// </summary>
        private void btnTestOther_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.txtSqlServer.Text))
            {
                this.lblTestResult.Text = Resources.DBSQL_EmptyServerName;
                this.lblTestResult.ForeColor = ColorError;
                return;
            }

            DBSQLTestUser._sqlServer = this.txtSqlServer.Text;
            Navigation.Next_AndBackOnly(this, DBSQLTestUser.Instance);
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private TextBox txtSqlServer;
        private Label lblServer;
        private Label lblUsername;
        private TextBox txtSqlUsername;
        private Label lblPassword;
        private TextBox txtSqlPassword;
        private Button btnTest;
        private Button btnNext;
        private Button btnCancel;
        private Button btnBack;
        private Button btnViewLog;
        private CheckBox cbDeleteSQLData;
        private RadioButton rbWindowsAuth;
        private RadioButton rbSQLAuth;
        private Label title;
        private Label lblTestResult;
        private CheckBox cbBackupHistSQLData;
        private CheckBox cbBackupLogSQLData;
        private CheckBox cbDeleteExistingSQLDataOnInstall;
        private FlowLayoutPanel flowOptionPanel;
        private Label lblWinAuthInfo;
        private Button btnTestOther;

        /// <summary>
        /// Disposes the designer's component container when disposing; the base call handles the
        /// form and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, applies layout and text from the form's resource file, wires the
        /// event handlers, and adds the controls to the form and its option panel. The designer
        /// checks cbDeleteSQLData, rbSQLAuth and both backup boxes; the constructor and
        /// CustomizeComponent then change some of these.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DBSQL));
            this.txtSqlServer = new TextBox();
            this.lblServer = new Label();
            this.lblUsername = new Label();
            this.txtSqlUsername = new TextBox();
            this.lblPassword = new Label();
            this.txtSqlPassword = new TextBox();
            this.btnTest = new Button();
            this.btnNext = new Button();
            this.btnCancel = new Button();
            this.btnBack = new Button();
            this.btnViewLog = new Button();
            this.cbDeleteSQLData = new CheckBox();
            this.rbWindowsAuth = new RadioButton();
            this.rbSQLAuth = new RadioButton();
            this.title = new Label();
            this.lblTestResult = new Label();
            this.cbBackupHistSQLData = new CheckBox();
            this.cbBackupLogSQLData = new CheckBox();
            this.cbDeleteExistingSQLDataOnInstall = new CheckBox();
            this.flowOptionPanel = new FlowLayoutPanel();
            this.lblWinAuthInfo = new Label();
            this.btnTestOther = new Button();
            this.flowOptionPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // txtSqlServer
            //
            resources.ApplyResources(this.txtSqlServer, "txtSqlServer");
            this.txtSqlServer.Name = "txtSqlServer";
            this.txtSqlServer.TextChanged += new EventHandler(this.txtSqlServer_TextChanged);
            //
            // lblServer
            //
            resources.ApplyResources(this.lblServer, "lblServer");
            this.lblServer.Name = "lblServer";
            //
            // lblUsername
            //
            resources.ApplyResources(this.lblUsername, "lblUsername");
            this.lblUsername.Name = "lblUsername";
            //
            // txtSqlUsername
            //
            resources.ApplyResources(this.txtSqlUsername, "txtSqlUsername");
            this.txtSqlUsername.Name = "txtSqlUsername";
            //
            // lblPassword
            //
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            //
            // txtSqlPassword
            //
            resources.ApplyResources(this.txtSqlPassword, "txtSqlPassword");
            this.txtSqlPassword.Name = "txtSqlPassword";
            this.txtSqlPassword.UseSystemPasswordChar = true;
            //
            // btnTest
            //
            this.btnTest.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(this.btnTest, "btnTest");
            this.btnTest.FlatAppearance.BorderSize = 0;
            this.btnTest.ForeColor = Color.White;
            this.btnTest.Name = "btnTest";
            this.btnTest.UseVisualStyleBackColor = false;
            this.btnTest.Click += new EventHandler(this.BtnTest_Click);
            //
            // btnNext
            //
            this.btnNext.BackColor = Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.ForeColor = Color.White;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new EventHandler(this.BtnNext_Click);
            //
            // btnCancel
            //
            this.btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.ForeColor = SystemColors.ControlDarkDark;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.BtnCancel_Click);
            //
            // btnBack
            //
            this.btnBack.BackColor = Color.White;
            this.btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.ForeColor = SystemColors.ControlDarkDark;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new EventHandler(this.BtnBack_Click);
            //
            // btnViewLog
            //
            this.btnViewLog.BackColor = Color.White;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnViewLog, "btnViewLog");
            this.btnViewLog.ForeColor = Color.SteelBlue;
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new EventHandler(this.BtnViewLog_Click);
            //
            // cbDeleteSQLData
            //
            resources.ApplyResources(this.cbDeleteSQLData, "cbDeleteSQLData");
            this.cbDeleteSQLData.Checked = true;
            this.cbDeleteSQLData.CheckState = CheckState.Checked;
            this.cbDeleteSQLData.Name = "cbDeleteSQLData";
            this.cbDeleteSQLData.UseVisualStyleBackColor = true;
            this.cbDeleteSQLData.CheckedChanged += new EventHandler(this.CbDeleteSQLData_CheckedChanged);
            //
            // rbWindowsAuth
            //
            resources.ApplyResources(this.rbWindowsAuth, "rbWindowsAuth");
            this.rbWindowsAuth.Name = "rbWindowsAuth";
            this.rbWindowsAuth.UseVisualStyleBackColor = true;
            this.rbWindowsAuth.CheckedChanged += new EventHandler(this.RbWindowsAuth_CheckedChanged);
            //
            // rbSQLAuth
            //
            resources.ApplyResources(this.rbSQLAuth, "rbSQLAuth");
            this.rbSQLAuth.Checked = true;
            this.rbSQLAuth.Name = "rbSQLAuth";
            this.rbSQLAuth.TabStop = true;
            this.rbSQLAuth.UseVisualStyleBackColor = true;
            this.rbSQLAuth.CheckedChanged += new EventHandler(this.RbSQLAuth_CheckedChanged);
            //
            // title
            //
            resources.ApplyResources(this.title, "title");
            this.title.BackColor = SystemColors.ButtonHighlight;
            this.title.Name = "title";
            //
            // lblTestResult
            //
            resources.ApplyResources(this.lblTestResult, "lblTestResult");
            this.lblTestResult.Name = "lblTestResult";
            //
            // cbBackupHistSQLData
            //
            resources.ApplyResources(this.cbBackupHistSQLData, "cbBackupHistSQLData");
            this.cbBackupHistSQLData.Checked = true;
            this.cbBackupHistSQLData.CheckState = CheckState.Checked;
            this.cbBackupHistSQLData.Name = "cbBackupHistSQLData";
            this.cbBackupHistSQLData.UseVisualStyleBackColor = true;
            //
            // cbBackupLogSQLData
            //
            resources.ApplyResources(this.cbBackupLogSQLData, "cbBackupLogSQLData");
            this.cbBackupLogSQLData.Checked = true;
            this.cbBackupLogSQLData.CheckState = CheckState.Checked;
            this.cbBackupLogSQLData.Name = "cbBackupLogSQLData";
            this.cbBackupLogSQLData.UseVisualStyleBackColor = true;
            //
            // cbDeleteExistingSQLDataOnInstall
            //
            resources.ApplyResources(this.cbDeleteExistingSQLDataOnInstall, "cbDeleteExistingSQLDataOnInstall");
            this.cbDeleteExistingSQLDataOnInstall.Name = "cbDeleteExistingSQLDataOnInstall";
            this.cbDeleteExistingSQLDataOnInstall.UseVisualStyleBackColor = true;
            //
            // flowOptionPanel
            //
            resources.ApplyResources(this.flowOptionPanel, "flowOptionPanel");
            this.flowOptionPanel.Controls.Add(this.cbBackupHistSQLData);
            this.flowOptionPanel.Controls.Add(this.cbBackupLogSQLData);
            this.flowOptionPanel.Controls.Add(this.cbDeleteSQLData);
            this.flowOptionPanel.Controls.Add(this.cbDeleteExistingSQLDataOnInstall);
            this.flowOptionPanel.Controls.Add(this.lblTestResult);
            this.flowOptionPanel.Name = "flowOptionPanel";
            //
            // lblWinAuthInfo
            //
            resources.ApplyResources(this.lblWinAuthInfo, "lblWinAuthInfo");
            this.lblWinAuthInfo.Name = "lblWinAuthInfo";
            //
            // btnTestOther
            //
            this.btnTestOther.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(this.btnTestOther, "btnTestOther");
            this.btnTestOther.FlatAppearance.BorderSize = 0;
            this.btnTestOther.ForeColor = Color.White;
            this.btnTestOther.Name = "btnTestOther";
            this.btnTestOther.UseVisualStyleBackColor = false;
            this.btnTestOther.Click += new EventHandler(this.btnTestOther_Click);
            //
            // DBSQL
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BackgroundImage = Resources.installer_background;
            this.Controls.Add(this.btnTestOther);
            this.Controls.Add(this.lblWinAuthInfo);
            this.Controls.Add(this.flowOptionPanel);
            this.Controls.Add(this.title);
            this.Controls.Add(this.rbSQLAuth);
            this.Controls.Add(this.rbWindowsAuth);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtSqlPassword);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.txtSqlUsername);
            this.Controls.Add(this.lblServer);
            this.Controls.Add(this.txtSqlServer);
            this.ForeColor = SystemColors.ControlText;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "DBSQL";
            this.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new MouseEventHandler(this.OnMouseUp);
            this.flowOptionPanel.ResumeLayout(false);
            this.flowOptionPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
