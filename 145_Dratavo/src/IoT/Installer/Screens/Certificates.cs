/*
 * Runs the installer screen where the user chooses the system root certificate: import one from a
 * password-protected file, or generate one and optionally export it. One lazily created form
 * instance is shared and re-adjusted on every access, so the import-only layout applies whenever
 * the PA service is not being installed. On an Update, the form's Load event looks up the existing
 * root server certificate in the PA database and prefills the import boxes with its path and a
 * fixed placeholder password. A flag records whether those prefilled values may be reused without
 * re-reading the file. On Next, ValidateAndSaveChoices picks a RootCertificateMode, validates the
 * inputs and writes the results into InstallerConfigs before the screen moves on.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using static System.Globalization.CultureInfo;

namespace Dratavo.IoT.Installer.Screens
{
    public class Certificates : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(Certificates));

        /// <summary>
        /// Single shared screen, created on the first read of Instance and kept, so its state
        /// survives moving Back and Next through the wizard.
        /// </summary>
        private static Certificates instance;

        // When the file/password boxes hold prefilled values from an existing-DB
        // cert (import-existing-file-and-bind-in-db), the user can save without
        // re-reading the cert file. Tracks whether those prefilled values are
        // still in play; flips back to false if the user edits anything.
        private bool RootCertificateUseExistingDbFileForImport;

        // The certificate path written into the location box during prefill.
        private string RootCertificatePrefilledFileName;

        internal static Certificates Instance
        {
            get
            {
                // Read once per access and reused for every check below.
                InstallerConfigs installerConfigs = InstallerConfigs;
                if (instance == null)
                {
                    instance = new Certificates();
                    // The designer already checks rbImport, so this assignment may raise no
                    // CheckedChanged event; the explicit UpdateWidgetsEnabled call below syncs the
                    // enabled states either way.
                    instance.rbImport.Checked = true;
                    // Taken from config only when the form is created; on later accesses the
                    // checkbox keeps whatever the user left in it.
                    instance.cbCleanTrustStore.Checked = installerConfigs.RootCertificateTrustStoreCleanUp;
                    instance.UpdateWidgetsEnabled();

                    // Display the "Restart Required" label only when a P.A. is being updated.
                    if (installerConfigs.SetupMethod != InstallMode.Update || !installerConfigs.ServiceConfigs[ServiceNamesEnum.PA].Install)
                    {
                        // Evaluated only at creation, so a later change to setup method or PA
                        // selection does not bring the label back.
                        instance.lblRemotePaUpdate.Visible = false;
                    }
                }
                // Runs on every access, so going back, changing whether PA is installed, and
                // returning reshapes the screen.
                if (installerConfigs.ServiceConfigs[ServiceNamesEnum.PA].Install)
                {
                    instance.label3.Enabled = true;
                    instance.label7.Visible = false;
                    instance.rbGenerate.Enabled = true;
                    // The trust-store clean-up choice is offered only for update setups that
                    // install PA.
                    instance.cbCleanTrustStore.Visible = installerConfigs.SetupMethod.IsUpdate();
                }
                else
                {
                    instance.label3.Enabled = false;
                    instance.label7.Visible = true;
                    instance.rbGenerate.Enabled = false;
                    // Unchecking generate and checking import forces import mode. The export
                    // widgets are disabled one by one here in case no CheckedChanged event fires
                    // because import was already selected.
                    instance.rbGenerate.Checked = false;
                    instance.chkExport.Enabled = false;
                    instance.btnBrowseForExport.Enabled = false;
                    instance.txtCertLocationForExport.Enabled = false;
                    instance.txtPasswordForExport.Enabled = false;
                    instance.rbImport.Checked = true;
                    instance.cbCleanTrustStore.Visible = false;
                }
                return instance;
            }
        }


        private Certificates()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            StyleButton(btnBrowse, ButtonTypeEnum.OTHER);
            StyleButton(btnBrowseForExport, ButtonTypeEnum.OTHER);

            // Load fires when the form is first shown, and the instance is shared, so the database
            // prefill runs at most once per installer run.
            Load += PrefillForUpdateAsync;
        }

        // On Update, prefill fields with existing database information
        private async void PrefillForUpdateAsync(object source, EventArgs eventArgs)
        {
            InstallerConfigs installerConfigs = InstallerConfigs;
            if (!installerConfigs.SetupMethod.IsUpdate())
            {
                return;
            }

            // Any database or lookup failure is only logged and leaves the boxes empty for manual
            // entry. No exception leaves this async void handler, and the finally restores the
            // cursor.
            try
            {
                Cursor = Cursors.WaitCursor;

                if (installerConfigs.ServiceConfigs[ServiceNamesEnum.PA].Install)
                {
                    await PrepopulateFromDbAsync(ComponentType.PA, ConnectDbs.ServicePrimaryDbMap[ServiceNamesEnum.PA]);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Could not pre-populate root certificate form");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private async Task PrepopulateFromDbAsync(ComponentType componentType, string dbName)
        {
            // Takes the first element of the connection-string tuple and keeps the first
            // certificate that is both a SERVER protocol and a ROOT type; any others are ignored.
            CertificateInstallerDto cert = (await CertificateHelper.GetConnectCertificatesForComponentAsync(InstallerConfigs.GetConnectionStringFromConfig(dbName).Item1, componentType))
                .Where(x => x.Protocol == Protocol.SERVER && x.CertificateType == CertificateType.ROOT)
                .FirstOrDefault();
            if (cert == null)
            {
                Log.Warning("System Root Certificate not found in {ComponentType} DB. Can't pre-populate the inputs", componentType);
                return;
            }

            rbImport.Checked = true;
            // Called directly because setting Checked to a value it already holds raises no event.
            // The flag is still false on the first prefill, so the reset inside clears nothing
            // before the new values are written.
            RbGenerate_CheckedChanged(this, null);

            // With a blank stored file name, import stays selected but nothing is prefilled and
            // the flag stays false, so a new file must be chosen.
            if (!string.IsNullOrWhiteSpace(cert.FileName))
            {
                txtCertLocation.Text = cert.FileName;
                RootCertificatePrefilledFileName = cert.FileName;
                // Not a real password. ValidateAndSaveChoices compares the box against this exact
                // literal to tell whether the user typed over it.
                txtPassword.Text = "PASSWORD PLACEHOLDER";
                toolTipPrefilledInputs.SetToolTip(txtCertLocation, Properties.Resources.Prefill_Inputs_Explanation);
                toolTipPrefilledInputs.SetToolTip(txtPassword, Properties.Resources.Prefill_Inputs_Explanation);
                RootCertificateUseExistingDbFileForImport = true;
            }
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                Title = Properties.Resources.Certificate_Import_Title,
                Filter = CertPrivateKeyPasswordProtectedExtensionFilter
            };
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                // Reset runs before the new path is written; the other order would let the reset
                // clear txtCertLocation and wipe the path just chosen.
                ResetUseExistingFileSettings();
                txtCertLocation.Text = fileDialog.FileName;
            }
        }

        private void BtnBrowseForExport_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                Title = Properties.Resources.Certificate_Export_Title,
                Filter = CertPrivateKeyPasswordProtectedExtensionFilter,
                CheckFileExists = false
            };
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                ResetUseExistingFileSettings();
                txtCertLocationForExport.Text = fileDialog.FileName;
            }
        }

        private void RbImport_CheckedChanged(object sender, EventArgs e)
        {
            // Any mode switch drops the prefilled values, so switching to generate and back to
            // import leaves the import boxes empty.
            UpdateWidgetsEnabled();
            ResetUseExistingFileSettings();
        }

        private void RbGenerate_CheckedChanged(object sender, EventArgs e)
        {
            UpdateWidgetsEnabled();
            ResetUseExistingFileSettings();
        }

        private void ChkExport_CheckedChanged_1(object sender, EventArgs e)
        {
            UpdateWidgetsEnabled();
            ResetUseExistingFileSettings();
        }

        // Grey out widgets that have no relevance.
        private void UpdateWidgetsEnabled()
        {
            // Import selected: only the import path, browse and password widgets are enabled.
            // Generate selected: the export checkbox is enabled, and the export path, browse and
            // password only while it is checked (generate with export unchecked leaves all of them
            // disabled).
            bool import = false;
            if (rbImport.Checked)
            {
                import = true;
            }

            btnBrowse.Enabled = import;
            txtCertLocation.Enabled = import;
            txtPassword.Enabled = import;

            chkExport.Enabled = !import;
            btnBrowseForExport.Enabled = !import && chkExport.Checked;
            txtCertLocationForExport.Enabled = !import && chkExport.Checked;
            txtPasswordForExport.Enabled = !import && chkExport.Checked;
        }

        // User changed a field; cancel "prefilled from existing DB cert" semantics.
        private void ResetUseExistingFileSettings()
        {
            // The boxes and tooltips are cleared only if they still hold prefilled values, so text
            // the user entered themselves survives a mode switch.
            if (RootCertificateUseExistingDbFileForImport)
            {
                txtCertLocation.Text = string.Empty;
                txtPassword.Text = string.Empty;
                toolTipPrefilledInputs.SetToolTip(txtCertLocation, null);
                toolTipPrefilledInputs.SetToolTip(txtPassword, null);
            }
            RootCertificateUseExistingDbFileForImport = false;
        }

        private bool ValidateAndSaveChoices()
        {
            // Cleared first so a failed validation, or a mode that does not use a value, does not
            // leave a stale value from an earlier Next.
            InstallerConfigs.RootCertificateFilePath = null;
            InstallerConfigs.RootCertificatePassword = null;
            InstallerConfigs.ImportedRootCertificatePfx = null;

            // The literal must match the one written into the password box during prefill. Any
            // other text means the user typed a real password, so the file has to be read and
            // validated again. The same applies when the location box no longer holds the
            // prefilled path.
            if (RootCertificateUseExistingDbFileForImport
                && (txtPassword.Text != "PASSWORD PLACEHOLDER" || txtCertLocation.Text != RootCertificatePrefilledFileName))
            {
                // user typed in a new password or path. reset settings for UseExistingFile
                toolTipPrefilledInputs.SetToolTip(txtCertLocation, null);
                // Dropping the flag here makes the import branch below use ImportNewCert and full
                // file validation. Example: prefilled path kept, but the user typed a real
                // password, so the file is read again with that password.
                toolTipPrefilledInputs.SetToolTip(txtPassword, null);
                RootCertificateUseExistingDbFileForImport = false;
            }

            if (rbImport.Checked)
            {
                // Existing-file mode is used only when both prefilled values are still untouched;
                // the mode sent to the validator follows the same flag.
                InstallerConfigs.RootCertMode = RootCertificateUseExistingDbFileForImport
                    ? RootCertificateMode.ImportExistingFileAndBindInDb
                    : RootCertificateMode.ImportNewCert;

                // The key must be exportable and persisted in the key set, the file must contain a
                // private key, and the certificate must have at least the configured remaining
                // lifetime.
                CertificateValidationRequest certConfig = new CertificateValidationRequest
                {
                    Mode = RootCertificateUseExistingDbFileForImport
                        ? ServerCertificateMode.UseExistingFile
                        : ServerCertificateMode.Import,
                    FilePath = txtCertLocation.Text,
                    Password = txtPassword.Text,
                    StorageFlags = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet,
                    MustHavePrivateKey = true,
                    IsCustomRoot = true,
                    MinAllowedRestOfExpirationTime = CertificatesConstants.RootCertMinAllowedRestOfExpirationTime,
                };

                var validationResult = CertificateHelper.ValidateCertificateFile(certConfig);
                if (!validationResult.IsSuccess)
                {
                    // The path is passed so a FileNotFound error can name it in the message.
                    DisplayErrorMessage(validationResult.Error, certConfig.FilePath);
                    return false;
                }

                InstallerConfigs.RootCertificatePassword = certConfig.Password;
                InstallerConfigs.ImportedRootCertificatePfx = validationResult.X509Certificate2;
            }
            else if (chkExport.Checked)
            {
                // Generate-and-export validates only the target path and password; the actual
                // export happens later from the saved config.
                InstallerConfigs.RootCertMode = RootCertificateMode.GenerateAndBindInDbAndExport;

                var certConfig = new CertificateValidationRequest
                {
                    FilePath = txtCertLocationForExport.Text,
                    Password = txtPasswordForExport.Text
                };

                var validationResult = CertificateHelper.ValidateCertificateExport(certConfig);
                if (!validationResult.IsSuccess)
                {
                    DisplayErrorMessage(validationResult.Error);
                    return false;
                }

                InstallerConfigs.RootCertificateFilePath = certConfig.FilePath;
                InstallerConfigs.RootCertificatePassword = certConfig.Password;
            }
            else
            {
                // Generating without export needs no user input, so nothing is validated.
                InstallerConfigs.RootCertMode = RootCertificateMode.GenerateAndBindInDb;
            }

            // Reached only after the chosen mode passed validation; every failure path returns
            // false before this point.
            RootCertificateIsDefined = true;
            // Saved in all three modes, even when the checkbox is hidden.
            InstallerConfigs.RootCertificateTrustStoreCleanUp = cbCleanTrustStore.Checked;
            return true;
        }

        private void DisplayErrorMessage(CertificateValidationError error, string filePath = "")
        {
            // Built before the lookup so the FileNotFound entry can carry the path; export errors
            // pass no path, so an empty string is formatted in.
            string certificateImportFileNotFoundError = String.Format(CurrentCulture, Properties.Resources.Certificate_ImportFileNotFound_Error, filePath);

            Dictionary<CertificateValidationError, (string, string)> errorMessages =
                new()
                {
                    { CertificateValidationError.FileNameBlank, (Properties.Resources.Certificate_ImportFileNameBlank_Error, Properties.Resources.Certificate_FileNotFound_Title) },
                    { CertificateValidationError.FileNotFound, (certificateImportFileNotFoundError, Properties.Resources.Certificate_FileNotFound_Title) },
                    { CertificateValidationError.PrivateKeyMissing, (Properties.Resources.Certificate_InvalidPrivateKey_Error, Properties.Resources.Certificate_InvalidPrivateKey_Title) },
                    { CertificateValidationError.NotHavingRestrictiveFilePermissions, (Properties.Resources.Certificate_PrivateKeyNotProtected, Properties.Resources.Certificate_VerificationFailed_Title) },
                    { CertificateValidationError.VerificationFailed, (Properties.Resources.Certificate_VerificationFailed_Error, Properties.Resources.Certificate_VerificationFailed_Title) },
                    { CertificateValidationError.Expired, (Properties.Resources.Certificate_HasExpired, Properties.Resources.Certificate_VerificationFailed_Title) },
                    { CertificateValidationError.WillExpireTooSoon, (Properties.Resources.Certificate_WillExpireTooSoon, Properties.Resources.Certificate_VerificationFailed_Title) },
                    { CertificateValidationError.NotYetValid, (Properties.Resources.Certificate_NotYetValid, Properties.Resources.Certificate_VerificationFailed_Title) },
                    { CertificateValidationError.MissingCaSigningConstraint, (Properties.Resources.Certificate_LacksCaSigningConstraint, Properties.Resources.Certificate_VerificationFailed_Title) },
                    { CertificateValidationError.InvalidCertificate, ("The certificate could not be opened.", Properties.Resources.Certificate_InvalidCertificate) },
                    { CertificateValidationError.NotValidCertificate, ("The file does not appear to be a valid certificate.", Properties.Resources.Certificate_InvalidCertificate) },
                    { CertificateValidationError.InvalidPath, ("Certificate export location is not a valid file path.", "Invalid Path") },
                    { CertificateValidationError.PassWordNotSpecified, ("A password is required for certificate export.", "Password Required") }
                };

            // Each known error maps to a (message, caption) pair. Any error missing from the table
            // falls back to the generic invalid-certificate text with no caption.
            if (errorMessages.ContainsKey(error))
            {
                var (msg, captn) = errorMessages[error];
                MessageBox.Show(msg, captn);
            }
            else
            {
                MessageBox.Show(Properties.Resources.Certificate_InvalidCertificate);
            }
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // Stays on this screen when validation fails; the error message has already been
            // shown.
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (MaybeExit(this))
            {
                // Exits only when MaybeExit returns true.
                Application.Exit();
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // The form is borderless, so its mouse events are forwarded to the base class drag
            // helpers.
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

        protected override void Dispose(bool disposing)
        {
            // components owns the prefill tooltip, so disposing it releases the tooltip as well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer
        private System.ComponentModel.IContainer components = null;

        private Label lblInfo;
        private Label lblCertLocation;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private TextBox txtCertLocation;
        private Button btnBrowse;
        private TextBox txtPassword;
        private Label label1;
        private RadioButton rbImport;
        private RadioButton rbGenerate;
        private Label label2;
        private Label label3;
        private CheckBox chkExport;
        private TextBox txtPasswordForExport;
        private Label label4;
        private Button btnBrowseForExport;
        private TextBox txtCertLocationForExport;
        private Label label5;
        private Label label6;
        private Label label7;
        private CheckBox cbCleanTrustStore;
        private Label lblRemotePaUpdate;
        private ToolTip toolTipPrefilledInputs;

        /// <summary>
        /// Texts, positions and sizes come from the form's resource file, keyed by control name,
        /// through ApplyResources. Import is checked and trust-store clean-up is ticked by default;
        /// the Instance getter then adjusts both.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Certificates));
            this.btnViewLog = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.lblCertLocation = new System.Windows.Forms.Label();
            this.lblInfo = new System.Windows.Forms.Label();
            this.txtCertLocation = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.rbImport = new System.Windows.Forms.RadioButton();
            this.rbGenerate = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.chkExport = new System.Windows.Forms.CheckBox();
            this.txtPasswordForExport = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnBrowseForExport = new System.Windows.Forms.Button();
            this.txtCertLocationForExport = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.cbCleanTrustStore = new System.Windows.Forms.CheckBox();
            this.lblRemotePaUpdate = new System.Windows.Forms.Label();
            this.toolTipPrefilledInputs = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // btnViewLog
            // 
            this.btnViewLog.BackColor = System.Drawing.Color.White;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnViewLog, "btnViewLog");
            this.btnViewLog.ForeColor = System.Drawing.Color.SteelBlue;
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new System.EventHandler(this.BtnViewLog_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.White;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // btnBack
            // 
            this.btnBack.BackColor = System.Drawing.Color.White;
            this.btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = false;
            this.btnBack.Click += new System.EventHandler(this.BtnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.BackColor = System.Drawing.Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.ForeColor = System.Drawing.Color.White;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = false;
            this.btnNext.Click += new System.EventHandler(this.BtnNext_Click);
            // 
            // lblCertLocation
            // 
            resources.ApplyResources(this.lblCertLocation, "lblCertLocation");
            this.lblCertLocation.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.lblCertLocation.Name = "lblCertLocation";
            // 
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.BackColor = System.Drawing.SystemColors.HighlightText;
            this.lblInfo.Name = "lblInfo";
            // 
            // txtCertLocation
            // 
            resources.ApplyResources(this.txtCertLocation, "txtCertLocation");
            this.txtCertLocation.Name = "txtCertLocation";
            // 
            // btnBrowse
            // 
            this.btnBrowse.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.FlatAppearance.BorderSize = 0;
            this.btnBrowse.ForeColor = System.Drawing.Color.White;
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = false;
            this.btnBrowse.Click += new System.EventHandler(this.BtnBrowse_Click);
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label1.Name = "label1";
            // 
            // rbImport
            // 
            resources.ApplyResources(this.rbImport, "rbImport");
            this.rbImport.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rbImport.Checked = true;
            this.rbImport.Name = "rbImport";
            this.rbImport.TabStop = true;
            this.rbImport.UseVisualStyleBackColor = false;
            this.rbImport.CheckedChanged += new System.EventHandler(this.RbImport_CheckedChanged);
            // 
            // rbGenerate
            // 
            resources.ApplyResources(this.rbGenerate, "rbGenerate");
            this.rbGenerate.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rbGenerate.Name = "rbGenerate";
            this.rbGenerate.UseVisualStyleBackColor = false;
            this.rbGenerate.CheckedChanged += new System.EventHandler(this.RbGenerate_CheckedChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label3.Name = "label3";
            // 
            // chkExport
            // 
            resources.ApplyResources(this.chkExport, "chkExport");
            this.chkExport.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.chkExport.Name = "chkExport";
            this.chkExport.UseVisualStyleBackColor = false;
            this.chkExport.CheckedChanged += new System.EventHandler(this.ChkExport_CheckedChanged_1);
            // 
            // txtPasswordForExport
            // 
            resources.ApplyResources(this.txtPasswordForExport, "txtPasswordForExport");
            this.txtPasswordForExport.Name = "txtPasswordForExport";
            this.txtPasswordForExport.UseSystemPasswordChar = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label4.Name = "label4";
            // 
            // btnBrowseForExport
            // 
            this.btnBrowseForExport.BackColor = System.Drawing.Color.LightSeaGreen;
            this.btnBrowseForExport.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnBrowseForExport, "btnBrowseForExport");
            this.btnBrowseForExport.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.btnBrowseForExport.Name = "btnBrowseForExport";
            this.btnBrowseForExport.UseVisualStyleBackColor = false;
            this.btnBrowseForExport.Click += new System.EventHandler(this.BtnBrowseForExport_Click);
            // 
            // txtCertLocationForExport
            // 
            resources.ApplyResources(this.txtCertLocationForExport, "txtCertLocationForExport");
            this.txtCertLocationForExport.Name = "txtCertLocationForExport";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = System.Drawing.Color.White;
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label7.ForeColor = System.Drawing.Color.Orange;
            this.label7.Name = "label7";
            // 
            // cbCleanTrustStore
            // 
            resources.ApplyResources(this.cbCleanTrustStore, "cbCleanTrustStore");
            this.cbCleanTrustStore.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.cbCleanTrustStore.Checked = true;
            this.cbCleanTrustStore.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCleanTrustStore.Name = "cbCleanTrustStore";
            this.cbCleanTrustStore.UseVisualStyleBackColor = false;
            // 
            // lblRemotePaUpdate
            // 
            resources.ApplyResources(this.lblRemotePaUpdate, "lblRemotePaUpdate");
            this.lblRemotePaUpdate.BackColor = System.Drawing.SystemColors.HighlightText;
            this.lblRemotePaUpdate.ForeColor = System.Drawing.Color.Orange;
            this.lblRemotePaUpdate.Name = "lblRemotePaUpdate";
            // 
            // Certificates
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lblRemotePaUpdate);
            this.Controls.Add(this.cbCleanTrustStore);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtPasswordForExport);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnBrowseForExport);
            this.Controls.Add(this.txtCertLocationForExport);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.chkExport);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rbGenerate);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.rbImport);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtCertLocation);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblCertLocation);
            this.Controls.Add(this.lblInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "Certificates";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
