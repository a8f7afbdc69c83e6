/*
 * Drives the installer page that picks the HTTP server certificate for the management service. The
 * user chooses one of three options: the root certificate (from the previous step or from the
 * active server), a password-protected file, or a thumbprint looked up in the My store. The
 * Instance getter creates one shared form and refreshes the first option's wording on each access.
 * When the installer is updating, the getter prefills the form from the saved config, and the Load
 * handler prefills it from the certificate record stored in the database. Next runs
 * ValidateAndSaveChoices, which writes the chosen mode and details into the first
 * CertificatesToImport entry and then asks the user to confirm any certificate warnings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Certificate.Validation;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Dratavo.Connect.Installer.Properties;
using CertificateType = Dratavo.Connect.Common.Certificate.CertificateType;
using Protocol = Dratavo.Connect.Common.Certificate.Protocol;

namespace Dratavo.Connect.Installer.Screens
{
    // ReSharper disable once InconsistentNaming
    public class Certificates2 : BaseInstallForm
    {
        /// <summary>
        ///     Logger class
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext<Certificates2>();

        /// <summary>
        /// Instance of the Form
        /// </summary>
        private static Certificates2 instance;

        /// <summary>
        /// Use the existing file that is provided with ManagementServer.
        /// </summary>
        private bool HttpCertificateUseExistingDbFileForImport;

        /// <summary>
        /// A copy of the values inside the database detected during the setup.
        /// </summary>
        private CertificateInstallerDto existingManagementServiceHttp;

        /// <summary>
        ///     Instance of this class. Singleton.
        /// </summary>
        internal static Certificates2 Instance
        {
            // Each access can change the form: the first option's text follows the failover flags,
            // and in UpdateVersion mode the config values are written in again, replacing anything
            // the user typed since the last access.
            get
            {
                // The form is created once and reused, so its field values and the reuse-file flag
                // persist when the user navigates away and back.
                if (instance == null)
                {
                    instance = new Certificates2();

                    // This is just some default setting
                    instance.rbCaStep1.Checked = true;
                    // The designer already checks rbCaStep1, so setting Checked again may raise no
                    // CheckedChanged event; the enabled state is therefore applied directly.
                    instance.UpdateWidgetsEnabled();
                }

                if (FailoverHttpCertIsNotProvided || FailoverManualHttpCertRequested)
                {
                    instance.rbCaStep1.Text = Resources.Certificate2_User_Root_From_Active_MS;
                }
                else
                {
                    instance.rbCaStep1.Text = Resources.Certificate2_User_Root_From_Prev_Step;
                }

                // Prefill form based on installation configs
                if (InstallerConfigs.SetupMethod == InstallMode.UpdateVersion)
                {
                    instance.PrefillFromConfig();
                }

                return instance;
            }
        }

        /// <summary>
        /// Private, so forms are only created through Instance.
        /// </summary>
        private Certificates2()
        {
            InitializeComponent();

            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            StyleButton(btnBrowse, ButtonTypeEnum.OTHER);

            // Load is raised once per form, before it is first shown, so the database prefill runs
            // after the getter's config prefill on the first display and overrides it where a
            // record is found.
            Load += PrefillForUpdateAsync;
        }

        /// <summary>
        /// Returns at once unless the setup method counts as an update. It also returns, leaving
        /// the current inputs, when no HTTP server record exists for the management server.
        /// </summary>
        private async void PrefillForUpdateAsync(object source, EventArgs eventArgs)
        {
            if (InstallerConfigs.SetupMethod.IsUpdate() == false)
            {
                return;
            }
            try
            {
                this.Cursor = Cursors.WaitCursor;

                // Get the connection string
                string connectionString = InstallerConfigs.GetConnectionStringFromConfig("DratavoConnectManagementServer").Item1;
                // The encryption keys are set up before the read because the same
                // InstallerEncryptor is passed into it.
                InstallerExtras.UseEncryptionKeysFromInstalledMs(InstallerConfigs, InstallerEncryptor);

                // Of all certificate records for the management server, only the first one with
                // Http protocol and server type is used.
                CertificateInstallerDto mSHttpDbValue = (await CertificateHelper.GetConnectCertificatesForComponentAsync(connectionString, ComponentType.ManagementServer, InstallerEncryptor))
                    .FirstOrDefault(x => x.Protocol == Protocol.Http && x.CertificateType == CertificateType.server);

                if(mSHttpDbValue == null)
                {
                    Log.Warning($"MS Http Certificate not found in DB. Can't pre-populate the inputs");
                    return;
                }

                // Pre-Fill UI inputs based on values inside Database
                if (mSHttpDbValue.CertificateSource == CertificateSource.File)
                {
                    // Checking the radio raises CheckedChanged, which clears the reuse flag. The
                    // flag is therefore set further down, after this line, or it would be wiped
                    // straight away.
                    rbCaLoadFromFile.Checked = true;
                    UpdateWidgetsEnabled();

                    // With a blank stored file name, the file option is selected but left empty
                    // and reuse is not turned on, so the user must supply a file.
                    if (!string.IsNullOrWhiteSpace(mSHttpDbValue.FileName))
                    {
                        txtCertLocation.Text = mSHttpDbValue.FileName;
                        txtPassword.Text = "PASSWORD PLACEHOLDER";

                        this.toolTipPrefilledInputs.SetToolTip(this.txtCertLocation, Resources.Prefill_Inputs_Explanation);
                        this.toolTipPrefilledInputs.SetToolTip(this.txtPassword, Resources.Prefill_Inputs_Explanation);

                        this.HttpCertificateUseExistingDbFileForImport = true;
                        this.existingManagementServiceHttp = mSHttpDbValue;
                    }
                }
                else if (mSHttpDbValue.CertificateSource == CertificateSource.TrustStore)
                {
                    rbCaHash.Checked = true;
                    UpdateWidgetsEnabled();

                    // A null thumbprint is shown as an empty box, which validation then rejects as
                    // empty.
                    txtCaHash.Text = mSHttpDbValue.Thumbprint ?? string.Empty;

                    this.toolTipPrefilledInputs.SetToolTip(this.txtCaHash, Resources.Prefill_Inputs_Explanation);
                }

            }
            catch (Exception ex)
            {
                // Any failure during the read is only logged; the page stays usable with whatever
                // inputs it already had.
                Log.Warning(ex, "Could not pre-populate MS http certificate form");
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Title = Resources.Certificate2_Import_Title,
                Filter = CertPrivateKeyPasswordProtectedExtensionFilter
            };
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Reuse is dropped before the path is written, because the reset clears
                // txtCertLocation while the flag is set.
                ResetUseExistingFileSettings();
                txtCertLocation.Text = dlg.FileName;
            }
        }

        private void rbCaStep1_CheckedChanged(object sender, EventArgs e)
        {
            UpdateWidgetsEnabled();
            ResetUseExistingFileSettings();
        }

        private void rbCaLoadFromFile_CheckedChanged(object sender, EventArgs e)
        {
            UpdateWidgetsEnabled();
            ResetUseExistingFileSettings();
        }

        private void rbCaHash_CheckedChanged(object sender, EventArgs e)
        {
            UpdateWidgetsEnabled();
            ResetUseExistingFileSettings();
        }

        /// <summary>
        /// Only the selected option's inputs are editable: the file option enables the path,
        /// password and browse button, and the thumbprint option enables the hash box.
        /// </summary>
        private void UpdateWidgetsEnabled()
        {
            txtCertLocation.Enabled = rbCaLoadFromFile.Checked;
            txtPassword.Enabled = rbCaLoadFromFile.Checked;
            btnBrowse.Enabled = rbCaLoadFromFile.Checked;

            txtCaHash.Enabled = rbCaHash.Checked;
        }

        /// <summary>
        /// The boxes and tooltips are cleared only if they were filled from the database. The flag
        /// always ends up false, so every radio change starts from a fresh file choice.
        /// </summary>
        private void ResetUseExistingFileSettings()
        {
            if (HttpCertificateUseExistingDbFileForImport)
            {
                this.txtCertLocation.Text = string.Empty;
                this.txtPassword.Text = string.Empty;

                this.toolTipPrefilledInputs.SetToolTip(this.txtCertLocation, null);
                this.toolTipPrefilledInputs.SetToolTip(this.txtPassword, null);
                this.existingManagementServiceHttp = null;
            }
            
            HttpCertificateUseExistingDbFileForImport = false;

        }

        /// <summary>
        /// Returns true when the page may move on. Mode, path, password or hash are written
        /// straight into the shared config entry, so later pages see the user's choice.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {

            // The password box was prefilled with a literal placeholder, not the real password. If
            // the user typed anything else, the page stops reusing the stored file and validates
            // the typed path and password as a new PFX, as it does when the path was changed. This
            // literal must match the one written during prefill.
            if (HttpCertificateUseExistingDbFileForImport
                && (this.txtPassword.Text != "PASSWORD PLACEHOLDER" || this.txtCertLocation.Text != this.existingManagementServiceHttp?.FileName))
            {
                this.toolTipPrefilledInputs.SetToolTip(this.txtCertLocation, null);
                this.toolTipPrefilledInputs.SetToolTip(this.txtPassword, null);
                this.HttpCertificateUseExistingDbFileForImport = false;
                this.existingManagementServiceHttp = null;
            }

            
            CertificateValidationResult managementServiceCertResult = null;
            // First() throws if the service has no certificate entry, so the config must already
            // hold at least one.
            CertificateImportAndBindInfo mgmtCertConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS]
                .CertificatesToImport.First();

            // For the root option nothing is validated here, and managementServiceCertResult stays
            // null for the warning check below.
            if (rbCaStep1.Checked)
            {
                mgmtCertConfig.Mode = ServerCertificateMode.UseRootCert;
            }
            else if (rbCaLoadFromFile.Checked)
            {
                // Check file exists
                var validationConfig = new CertificateValidationRequest
                {
                    FilePath = txtCertLocation.Text,
                    Password = txtPassword.Text,
                    MustHavePrivateKey = true,
                    RootToValidateAgainst = InstallerConfigs.ImportedRootCertificatePfx,
                    SkipChainValidation = true
                };

                // The mode depends on whenever we want to use existing file.
                if (this.HttpCertificateUseExistingDbFileForImport)
                {
                    // Reuse mode is passed both to the saved entry and to the validator. The key
                    // length and algorithm from the database record go along with it when the
                    // record is present.
                    mgmtCertConfig.Mode = ServerCertificateMode.UsePreInstalled;
                    validationConfig.Mode = ServerCertificateMode.UsePreInstalled;

                    // If we have keylength, let's say how long it is.
                    if (this.existingManagementServiceHttp is not null)
                    {
                        validationConfig.CertificateKeyLengthForExistingCertificate = this.existingManagementServiceHttp.KeyLengthBits;
                        validationConfig.KeyAlgorithm = this.existingManagementServiceHttp.KeyAlgorithm;
                    }
                }
                else
                {
                    mgmtCertConfig.Mode = ServerCertificateMode.LoadFromFile;
                    validationConfig.Mode = ServerCertificateMode.LoadFromFile;
                }

                // A failed check shows the mapped error and returns false, so BtnNext_Click does
                // not navigate.
                managementServiceCertResult = CertificateHelper.ValidateCertificateFile(validationConfig);

                if (!managementServiceCertResult.IsSuccess)
                {
                    DisplayErrorMessage(managementServiceCertResult.Error);
                    return false;
                }

                // Path and password are stored exactly as typed and validated.
                mgmtCertConfig.FilePath = validationConfig.FilePath;
                mgmtCertConfig.Password = validationConfig.Password;
            }
            else if (rbCaHash.Checked)
            {
                // An empty or whitespace thumbprint is rejected before any store lookup.
                if (string.IsNullOrWhiteSpace(txtCaHash.Text))
                {
                    MessageBox.Show(Resources.Certificate2_EmptyThumbprint_Error, Resources.Certificate2_EmptyThumbprint_Title);
                    return false;
                }

                // Check hash matches some certificate
                var validationConfig = new CertificateValidationRequest
                {
                    Mode = ServerCertificateMode.LoadFromFileUseExistingInDb,
                    CertHash = txtCaHash.Text,
                    IsCustomRoot = false,
                    SkipBinding = true,
                    MustHavePrivateKey = true,
                    SkipPasswordValidation = true,
                    SkipChainValidation = true
                };
                // Every failure here, whatever its cause, shows the same not-found message.
                managementServiceCertResult = CertificateHelper.ValidateCertificateFromStore(validationConfig, StoreName.My);

                if (!managementServiceCertResult.IsSuccess)
                {
                    MessageBox.Show(Resources.Certificate2_NotFoundThumbprint_Error, Resources.Certificate2_NotFoundThumbprint_Title);
                    return false;
                }

                // The saved mode is LoadFromFileUseExistingInDb, the same value PrefillFromConfig
                // maps back to the thumbprint option.
                mgmtCertConfig.Mode = validationConfig.Mode;
                mgmtCertConfig.CertHash = validationConfig.CertHash;
            }

            // Let's now check for warnings (some certs aren't valid for next ~2 days)
            if(CertificateWarningsUi.TryGetWarningMessage(
               Resources.ResourceManager.GetString,
               out string warningMessage,
               out string warningTitle,
                managementServiceCertResult) == false)
            {
                // No warning means the choice is accepted without a prompt.
                return true; // nothing to show => all fine
            }

            // With a warning, Yes accepts the choice and No keeps the user on this page.
            return MessageBox.Show(
                warningMessage,
                warningTitle,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        /// <summary>
        /// Errors listed in CertValidationErrorMap get their own text and caption from resources;
        /// any other error shows a generic invalid-certificate message.
        /// </summary>
        private void DisplayErrorMessage(CertificateValidationError error)
        {
            if (InstallerUiConstants.CertValidationErrorMap.TryGetValue(error, out var messages))
            {
                MessageBox.Show(Resources.ResourceManager.GetString(messages.messageKey), Resources.ResourceManager.GetString(messages.captionKey));
            }
            else
            {
                MessageBox.Show(Resources.Certificate_InvalidCertificate);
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
            // Navigation happens only after validation succeeds and any warning is accepted.
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The installer exits only if MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The form has no border (FormBorderStyle.None), so these three handlers let the user drag
        /// the window.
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
        /// Maps the saved mode back to a radio option. Any other mode, including UsePreInstalled,
        /// leaves the form as it is. Checking a radio raises CheckedChanged first, which resets
        /// reuse and enables the inputs before the text is written.
        /// </summary>
        private void PrefillFromConfig()
        {
            // Indexing [0] throws if the entry list is empty.
            CertificateImportAndBindInfo certificateToImport = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].CertificatesToImport[0];

            // Pre-populate form with contents from the certificate to import
            switch (certificateToImport.Mode)
            {
                case ServerCertificateMode.UseRootCert:
                    rbCaStep1.Checked = true;
                    break;
                case ServerCertificateMode.LoadFromFile:
                    rbCaLoadFromFile.Checked = true;
                    txtCertLocation.Text = certificateToImport.FilePath;
                    txtPassword.Text = certificateToImport.Password;
                    break;
                case ServerCertificateMode.LoadFromFileUseExistingInDb:
                    rbCaHash.Checked = true;
                    txtCaHash.Text = certificateToImport.CertHash;
                    break;
            }
        }

        /// <summary>
        ///     Clean up resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip created in InitializeComponent, so disposing it releases
            // the tooltip too.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label lblCertLocation;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnViewLog;
        private System.Windows.Forms.TextBox txtCertLocation;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.RadioButton rbCaStep1;
        private System.Windows.Forms.RadioButton rbCaLoadFromFile;
        private System.Windows.Forms.RadioButton rbCaHash;
        private System.Windows.Forms.TextBox txtCaHash;
        private System.Windows.Forms.Label label7;

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// Shows the prefill explanation on inputs filled from the database; the tooltip is removed
        /// (set to null) whenever those inputs stop being reused.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTipPrefilledInputs;

        /// <summary>
        /// Most positions and texts come from the form's resources through ApplyResources. The
        /// password box masks its text, and every click, CheckedChanged and mouse handler in this
        /// class is wired up here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Certificates2));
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
            this.label6 = new System.Windows.Forms.Label();
            this.rbCaStep1 = new System.Windows.Forms.RadioButton();
            this.rbCaLoadFromFile = new System.Windows.Forms.RadioButton();
            this.rbCaHash = new System.Windows.Forms.RadioButton();
            this.txtCaHash = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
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
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label6.Name = "label6";
            // 
            // rbCaStep1
            // 
            resources.ApplyResources(this.rbCaStep1, "rbCaStep1");
            this.rbCaStep1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rbCaStep1.Checked = true;
            this.rbCaStep1.Name = "rbCaStep1";
            this.rbCaStep1.TabStop = true;
            this.rbCaStep1.UseVisualStyleBackColor = false;
            this.rbCaStep1.CheckedChanged += new System.EventHandler(this.rbCaStep1_CheckedChanged);
            // 
            // rbCaLoadFromFile
            // 
            resources.ApplyResources(this.rbCaLoadFromFile, "rbCaLoadFromFile");
            this.rbCaLoadFromFile.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rbCaLoadFromFile.Name = "rbCaLoadFromFile";
            this.rbCaLoadFromFile.UseVisualStyleBackColor = false;
            this.rbCaLoadFromFile.CheckedChanged += new System.EventHandler(this.rbCaLoadFromFile_CheckedChanged);
            // 
            // rbCaHash
            // 
            resources.ApplyResources(this.rbCaHash, "rbCaHash");
            this.rbCaHash.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rbCaHash.Name = "rbCaHash";
            this.rbCaHash.UseVisualStyleBackColor = false;
            this.rbCaHash.CheckedChanged += new System.EventHandler(this.rbCaHash_CheckedChanged);
            // 
            // txtCaHash
            // 
            resources.ApplyResources(this.txtCaHash, "txtCaHash");
            this.txtCaHash.Name = "txtCaHash";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label7.Name = "label7";
            // 
            // Certificates2
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::Dratavo.Connect.Installer.Properties.Resources.installer_background;
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtCaHash);
            this.Controls.Add(this.rbCaHash);
            this.Controls.Add(this.rbCaLoadFromFile);
            this.Controls.Add(this.rbCaStep1);
            this.Controls.Add(this.label6);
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
            this.Name = "Certificates2";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
