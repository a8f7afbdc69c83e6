/*
 * A wizard screen that chooses where the management server's HTTPS server certificate comes from:
 * the root certificate picked earlier, a password-protected file, or a thumbprint looked up in the
 * personal certificate store. One shared instance is handed out by Instance, which also sets the
 * first option's label and, in update mode, restores the choice saved in the installer
 * configuration. When the form loads in update mode, it reads the stored certificates from the
 * database and prefills the inputs. Next validates the selection and writes it into the first
 * certificate-import entry of the management server's service configuration. A flag records
 * whether a prefilled stored file is being reused; changing the option or browsing for a new file
 * clears it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Certificate.Validation;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Properties;

namespace Dratavo.IoT.Installer.Screens
{
    public class Certificates2 : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(Certificates2));
        /// <summary>
        /// Single shared form, created lazily by Instance and reused each time the wizard reaches
        /// this screen.
        /// </summary>
        private static Certificates2 instance;
        /// <summary>
        /// True only while the location and password boxes hold the prefilled stored certificate,
        /// so saving can reuse that file rather than load a new one.
        /// </summary>
        private bool HttpCertificateUseExistingDbFileForImport;

        // The certificate path written into the location box during prefill.
        private string HttpCertificatePrefilledFileName;

        private System.ComponentModel.IContainer components;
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
        private System.Windows.Forms.ToolTip toolTipPrefilledInputs;

        private Certificates2()
        {
            this.InitializeComponent();

            this.StyleButton(this.btnBack, ButtonTypeEnum.BACK);
            this.StyleButton(this.btnCancel, ButtonTypeEnum.CANCEL);
            this.StyleButton(this.btnNext, ButtonTypeEnum.NEXT);
            this.StyleButton(this.btnBrowse, ButtonTypeEnum.OTHER);

            // Load fires when the form is first shown, so the database prefill runs after Instance
            // has already applied the saved configuration.
            this.Load += this.PrefillForUpdateAsync;
        }

        internal static Certificates2 Instance
        {
            get
            {
                if (Certificates2.instance is null)
                {
                    // The first option starts checked, and UpdateWidgetsEnabled then disables the
                    // file and thumbprint inputs to match.
                    Certificates2.instance = new Certificates2 { rbCaStep1 = { Checked = true } };
                    Certificates2.instance.UpdateWidgetsEnabled();
                }

                // The label is recomputed on every read because the failover flags it depends on
                // can change between visits.
                if (FailoverHttpCertIsNotProvided || FailoverManualHttpCertRequested)
                {
                    Certificates2.instance.rbCaStep1.Text = Resources.Certificate2_User_Root_From_Active_MS;
                }
                else
                {
                    Certificates2.instance.rbCaStep1.Text = Resources.Certificate2_User_Root_From_Prev_Step;
                }

                // Runs on every read in update mode, so returning to the screen restores the last
                // saved choice.
                if (Certificates2.InstallerConfigs.SetupMethod == InstallMode.Update)
                    Certificates2.instance?.PrefillFromConfig();

                return Certificates2.instance;
            }
        }

        /// <summary>
        /// This async void Load handler catches every exception itself, because none can reach a
        /// caller. Outside update mode it returns before the cursor is changed.
        /// </summary>
        private async void PrefillForUpdateAsync(object source, EventArgs eventArgs)
        {
            if (!InstallerConfigs.SetupMethod.IsUpdate())
            {
                return;
            }

            try
            {
                this.Cursor = Cursors.WaitCursor;

                // Item1 of the pair from the configuration reader is the connection string used to
                // query the stored management server certificates.
                var certificates = await CertificateHelper.GetConnectCertificatesForComponentAsync(
                    InstallerExtras.GetConnectionStringFromConfig(
                        InstallerConfigs,
                        "DratavoConnectManagementServer").Item1,
                    ComponentType.MS);

                // Only the first stored entry that is both HTTP and of the server type is used.
                var httpCertData = certificates.FirstOrDefault(x =>
                        x.Protocol == Dratavo.IoT.Common.Certificate.Protocol.Http &&
                        x.CertificateType == Dratavo.IoT.Common.Certificate.CertificateType.Server);

                if (httpCertData == null)
                {
                    Log.Warning("MS Http Certificate not found in DB. Can't pre-populate the inputs");
                    return;
                }

                if (httpCertData.CertificateSource == CertificateSource.CertFile)
                {
                    // Checking the radio raises its CheckedChanged handler, which resets the flag.
                    // The flag is therefore set only at the end of this branch, after the event
                    // has run.
                    rbCaLoadFromFile.Checked = true;
                    UpdateWidgetsEnabled();

                    if (!string.IsNullOrWhiteSpace(httpCertData.FileName))
                    {
                        txtCertLocation.Text = httpCertData.FileName;
                        HttpCertificatePrefilledFileName = httpCertData.FileName;
                        // This fixed text stands for the stored password. ValidateAndSaveChoices
                        // compares against the same literal to tell whether the user typed a new
                        // one.
                        txtPassword.Text = "PASSWORD PLACEHOLDER";
                        toolTipPrefilledInputs.SetToolTip(txtCertLocation, Resources.Prefill_Inputs_Explanation);
                        toolTipPrefilledInputs.SetToolTip(txtPassword, Resources.Prefill_Inputs_Explanation);
                        HttpCertificateUseExistingDbFileForImport = true;
                        // If the stored file name is blank, the file option stays selected but
                        // both boxes are left empty and the flag stays false.
                        return;
                    }
                }
                else if (httpCertData.CertificateSource == CertificateSource.CertHash)
                {
                    rbCaHash.Checked = true;
                    UpdateWidgetsEnabled();
                    // A null thumbprint becomes an empty box, which ValidateAndSaveChoices rejects
                    // as blank.
                    txtCaHash.Text = httpCertData.Thumbprint ?? string.Empty;
                    toolTipPrefilledInputs.SetToolTip(txtCaHash, Resources.Prefill_Inputs_Explanation);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not pre-populate MS http certificate form");
            }
            finally
            {
                // The finally block also runs on the early returns inside the try, so the wait
                // cursor is always cleared.
                this.Cursor = Cursors.Default;
            }
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            var dialog = new OpenFileDialog { Title = Resources.Certificate2_Import_Title, Filter = BaseInstallForm.CertPrivateKeyPasswordProtectedExtensionFilter };
            if (dialog.ShowDialog() is not DialogResult.OK)
                return;

            // The reset has to come first, because while the flag is set it empties the location
            // box and would wipe the chosen path.
            this.ResetUseExistingFileSettings();
            this.txtCertLocation.Text = dialog.FileName;
        }

        /// <summary>
        /// CheckedChanged fires on the radio being cleared as well as the one being checked, so one
        /// switch runs these steps twice; both steps give the same result when repeated.
        /// </summary>
        private void rbCaStep1_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateWidgetsEnabled();
            this.ResetUseExistingFileSettings();
        }

        private void rbCaLoadFromFile_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateWidgetsEnabled();
            this.ResetUseExistingFileSettings();
        }

        private void rbCaHash_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateWidgetsEnabled();
            this.ResetUseExistingFileSettings();
        }

        /// <summary>
        /// The path, password and browse controls follow the file option, and the thumbprint box
        /// follows the hash option. The first option uses no inputs.
        /// </summary>
        private void UpdateWidgetsEnabled()
        {
            this.txtCertLocation.Enabled = this.rbCaLoadFromFile.Checked;
            this.txtPassword.Enabled = this.rbCaLoadFromFile.Checked;
            this.btnBrowse.Enabled = this.rbCaLoadFromFile.Checked;

            this.txtCaHash.Enabled = this.rbCaHash.Checked;
        }

        /// <summary>
        /// The boxes are cleared only when they hold prefilled stored values. The flag ends up
        /// false in every case.
        /// </summary>
        private void ResetUseExistingFileSettings()
        {
            if (HttpCertificateUseExistingDbFileForImport)
            {
                this.txtCertLocation.Text = string.Empty;
                this.txtPassword.Text = string.Empty;
                this.toolTipPrefilledInputs.SetToolTip(txtCertLocation, null);
                this.toolTipPrefilledInputs.SetToolTip(txtPassword, null);
            }

            this.HttpCertificateUseExistingDbFileForImport = false;
        }

        private bool ValidateAndSaveChoices()
        {
            // An edited password or path means the user is supplying the file again, so it is
            // loaded as a new file rather than reusing the stored one.
            if (this.HttpCertificateUseExistingDbFileForImport
                && (this.txtPassword.Text != "PASSWORD PLACEHOLDER" || this.txtCertLocation.Text != HttpCertificatePrefilledFileName))
            {
                this.toolTipPrefilledInputs.SetToolTip(txtCertLocation, null);
                this.toolTipPrefilledInputs.SetToolTip(txtPassword, null);
                this.HttpCertificateUseExistingDbFileForImport = false;
            }

            // Index 0 means the configuration must already hold at least one import entry for the
            // management server.
            var toImport = Certificates2.InstallerConfigs.ServiceConfigs[ServiceNamesEnum.ConnectMgmtServer].CertificatesToImport[0];
            if (this.rbCaStep1.Checked)
            {
                // use root certificates (discovered/imported via actual CertificateForm)
                toImport.Mode = ServerCertificateMode.UseRootCertificate;
            }
            else if (this.rbCaLoadFromFile.Checked)
            {
                // For example, if the prefilled path and placeholder password are left unchanged,
                // the flag stays true and the mode is UseExistingCertificateMS. Any edit to either
                // box gives LoadFromPfxFile.
                var certificateMode = this.HttpCertificateUseExistingDbFileForImport ? ServerCertificateMode.UseExistingCertificateMS : ServerCertificateMode.LoadFromPfxFile;
                toImport.Mode = certificateMode;

                // A private key is required and chain validation is skipped, so the file does not
                // need to chain to the imported root.
                var request = new CertificateValidationRequest
                {
                    Mode = certificateMode,
                    FilePath = this.txtCertLocation.Text,
                    Password = this.txtPassword.Text,
                    MustHavePrivateKey = true,
                    RootToValidateAgainst = InstallerConfigs.ImportedRootCertificatePfx,
                    SkipChainValidation = true
                };

                // Path and password are copied into the configuration only after validation
                // succeeds.
                var validation = CertificateHelper.ValidateCertificateFile(request);
                if (!validation.IsSuccess)
                {
                    this.DisplayErrorMessage(validation.Error);
                    return false;
                }

                // on success, update objects now
                toImport.FilePath = request.FilePath;
                toImport.Password = request.Password;
            }
            else if (this.rbCaHash.Checked)
            {
                if (string.IsNullOrWhiteSpace(this.txtCaHash.Text))
                {
                    MessageBox.Show(Resources.Certificate2_EmptyThumbprint_Error, Resources.Certificate2_EmptyThumbprint_Title);
                    return false;
                }

                // The helper returns a thumbprint, or null when no valid matching certificate is
                // in the store. That returned value, not the raw text in the box, is what gets
                // saved.
                var thumb = CertificateHelper.CheckStoreForValidCertByHash(this.txtCaHash.Text, StoreName.My, out var _);
                if (thumb is null)
                {
                    MessageBox.Show(Resources.Certificate2_NotFoundThumbprint_Error, Resources.Certificate2_NotFoundThumbprint_Title);
                    return false;
                }

                toImport.Mode = ServerCertificateMode.UseCertificateWithHash;
                toImport.CertHash = thumb;
            }

            return true;
        }

        private void DisplayErrorMessage(CertificateValidationError error)
        {
            // The map turns each validation error into title and message resource keys. Errors
            // without an entry get a generic invalid-certificate message.
            if (InstallerUiConstants.CertValidationErrorMap.TryGetValue(error, out var keys))
            {
                MessageBox.Show(Resources.ResourceManager.GetString(keys.Title), Resources.ResourceManager.GetString(keys.Message));
            }
            else
            {
                MessageBox.Show(Resources.Certificate_InvalidCertificate);
            }
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            this.ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // The wizard moves on only when the choice has been validated and saved. Otherwise the
            // user stays here with the error shown.
            if (this.ValidateAndSaveChoices())
                Navigation.Next(this);
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Exits the application only when MaybeExit returns true.
            if (MaybeExit(this))
            {
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// The form has no border, so these mouse handlers let the base form's drag helpers move
        /// the window.
        /// </summary>
        void OnMouseDown(object sender, MouseEventArgs e)
        {
            MouseDownDrag(sender, e);
        }

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            MouseMoveDrag(sender, e);
        }

        void OnMouseUp(object sender, MouseEventArgs e)
        {
            MouseUpDrag(sender, e);
        }

        /// <summary>
        /// Maps a saved mode back to its radio and inputs. Any other mode leaves the widgets
        /// unchanged. Checking a radio first runs its handler, which may clear the boxes before
        /// they are filled here.
        /// </summary>
        private void PrefillFromConfig()
        {
            var saved = Certificates2.InstallerConfigs.ServiceConfigs[ServiceNamesEnum.ConnectMgmtServer].CertificatesToImport[0];

            switch (saved.Mode)
            {
                case ServerCertificateMode.GenerateFromRootCertificate:
                    this.rbCaStep1.Checked = true;
                    break;
                case ServerCertificateMode.LoadFromPfxFile:
                    this.rbCaLoadFromFile.Checked = true;
                    this.txtCertLocation.Text = saved.FilePath;
                    this.txtPassword.Text = saved.Password;
                    break;
                case ServerCertificateMode.UseCertificateWithHash:
                    this.rbCaHash.Checked = true;
                    this.txtCaHash.Text = saved.CertHash;
                    break;
            }
        }

        /// <summary>
        /// The tooltip is registered in components, so it is disposed here along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ApplyResources loads each control's text, position and size from the form's resource
        /// file. Only colours, styles and event wiring are set in code.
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
            this.BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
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
