/*
 * Lets the installer user choose the root certificate: import a password-protected file, or
 * generate a new one and optionally export it to a file with a password. One form instance is
 * shared across wizard navigation, and the Instance getter re-applies from InstallerConfigs which
 * options are allowed each time it is fetched. On an update where the SOTICONNECTMS service is
 * installed, the Load handler reads the existing SSL root certificate record from that service's
 * database and prefills the import inputs. It also records whether a cloud link broker is
 * configured, along with its token certificate. Pressing Next runs ValidateAndSaveChoices, which
 * checks the chosen option and writes the mode, password and certificate into InstallerConfigs
 * before navigation moves on.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Certificate.Validation;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Dratavo.Connect.Installer.Common.Validation;
using Dratavo.Connect.Installer.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Wizard screen for the root certificate step; it is created only through the Instance
    /// property because the constructor is private.
    /// </summary>
    public class Certificates : BaseInstallForm
    {
        /// <summary>
        /// Logger tagged with this type; it is used to report prefill failures without interrupting
        /// the screen.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(Certificates));

        /// <summary>
        /// Single shared screen, created lazily on the first Instance access and kept for later
        /// visits, so text typed earlier survives Back and Next.
        /// </summary>
        private static Certificates instance;
        /// <summary>
        /// True while the import inputs hold the path and fixed password literal prefilled from the
        /// database record; any edit, browse or option change sets it back to false.
        /// </summary>
        private bool RootCertificateUseExistingDbFileForImport;
        /// <summary>
        /// Token certificate bytes and file name read from the database when a cloud link broker
        /// address is set; the default tuple holds a null array.
        /// </summary>
        private (byte[] Cert, string FileName) MsApiTokenCert;
        /// <summary>
        /// Set only by ConfigureUiForCloudLinkAsync; it decides whether choosing to generate a
        /// certificate turns on the cloud link certificate step.
        /// </summary>
        private bool UsingCloudLink;
        /// <summary>
        /// Database record behind the prefilled inputs; its FileName is compared with the location
        /// box, and its key length and algorithm are passed to validation.
        /// </summary>
        private CertificateInstallerDto existingConnectRoot;

        private System.ComponentModel.IContainer components;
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
        /// Styles the buttons and hooks the database prefill to Load, so the database is queried
        /// when the form loads and not when it is constructed.
        /// </summary>
        private Certificates()
        {
            InitializeComponent();

            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            StyleButton(btnBrowse, ButtonTypeEnum.OTHER);
            StyleButton(btnBrowseForExport, ButtonTypeEnum.OTHER);

            Load += PrefillForUpdateAsync;
        }

        /// <summary>
        /// Fetches the shared screen and resets the generate option from the current configs on
        /// every access, since the install mode can change between visits.
        /// </summary>
        internal static Certificates Instance
        {
            get
            {
                var iConfigs = InstallerConfigs;
                var isMS = iConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;
                var reInstallingMSOnUpdate = isMS && iConfigs.SetupMethod == InstallMode.UpdateVersion;
                // Any UpdateVersion setup counts here, whichever services are installed.
                var isRemotePAUpdate = iConfigs.SetupMethod == InstallMode.UpdateVersion;

                // First-time defaults only: import is preselected, and the trust store checkbox
                // takes its initial value from the configs, overriding the designer's checked
                // default.
                if (instance is null)
                {
                    instance = new Certificates();
                    instance.rbImport.Checked = true;
                    instance.cbCleanTrustStore.Checked = iConfigs.RootCertificateTrustStoreCleanUp;
                    instance.UpdateWidgetsEnabled();
                    if (!reInstallingMSOnUpdate && !isRemotePAUpdate)
                    {
                        instance.lblRemotePaUpdate.Visible = false;
                    }
                }

                // Generating a certificate is offered only when this service is installed and the
                // setup is not UpdateVersion; the trust store checkbox is shown only for update
                // modes.
                if (isMS && !isRemotePAUpdate)
                {
                    // if management server install then enable both certificate options
                    instance.label3.Enabled = true;
                    instance.label7.Visible = false;
                    instance.rbGenerate.Enabled = true;
                    instance.cbCleanTrustStore.Visible = iConfigs.SetupMethod.IsUpdate();
                }
                else
                {
                    // disable and uncheck the generate certificate option and it's dependent components
                    instance.label3.Enabled = false;
                    instance.label7.Visible = true;
                    instance.rbGenerate.Enabled = false;
                    // Forcing import back on keeps a generate choice from an earlier visit from
                    // surviving once generation is no longer allowed.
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

        /// <summary>
        /// Load handler declared async void, so every exception is caught and logged here;
        /// otherwise it would escape with no awaiting caller to observe it.
        /// </summary>
        private async void PrefillForUpdateAsync(object source, System.EventArgs eventArgs)
        {
            var iConfigs = InstallerConfigs;

            // Fresh installs have no existing database to read from, so they skip the prefill
            // entirely.
            if (!iConfigs.SetupMethod.IsUpdate())
            {
                return;
            }

            try
            {
                Cursor = Cursors.WaitCursor;

                if (iConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
                {
                    await PrepopulateFromDbAsync();
                }
            }
            catch (System.Exception e)
            {
                Log.Warning(e, "Could not pre-populate root certificate form");
            }
            finally
            {
                // Restores the cursor even when the database read fails, so a failed prefill does
                // not leave the wait cursor on.
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Prefills the import inputs from the installed service's database, detecting cloud link
        /// first so its flag is set even when no root record exists.
        /// </summary>
        private async Task PrepopulateFromDbAsync()
        {
            var msConnectionString = ConnectDbs.ServicePrimaryDbMap[ServiceNamesEnum.SOTICONNECTMS];

            // Loads the encryption keys from the installed service into InstallerEncryptor before
            // its database is read, since the certificate lookup below decrypts with that
            // encryptor.
            InstallerExtras.UseEncryptionKeysFromInstalledMs(InstallerConfigs, InstallerEncryptor);

            var connectionString = InstallerExtras.GetConnectionStringFromConfig(InstallerConfigs, msConnectionString).Item1;

            await ConfigureUiForCloudLinkAsync(connectionString);

            var componentType = ComponentType.ManagementServer;

            // Takes the first SSL root record for the management server component; the result is
            // null when none exists, and the method then stops after logging.
            var connectCertificate =
                (await CertificateHelper.GetConnectCertificatesForComponentAsync(connectionString, componentType, InstallerEncryptor))
                .FirstOrDefault(x => x.Protocol == Dratavo.Connect.Common.Certificate.Protocol.Ssl && x.CertificateType == CertificateType.root);

            if (connectCertificate is null)
            {
                Log.Warning("System Root Certificate not found in {ComponentType} DB. Can't pre-populate the inputs", componentType);
                return;
            }

            // pre-fill the form
            rbImport.Checked = true;
            // Calls the change handler by hand because the radio button may already be checked, in
            // which case no event fires; it must run before the flag is set below, since the
            // handler's reset would clear it.
            RbGenerate_CheckedChanged(this, null); // simulate the value change event, which disables the other inputs
            if (!string.IsNullOrWhiteSpace(connectCertificate.FileName))
            {
                txtCertLocation.Text = connectCertificate.FileName;
                // This literal must match the one checked in ValidateAndSaveChoices, which
                // compares against it to detect whether the password was edited.
                txtPassword.Text = "PASSWORD PLACEHOLDER";
                toolTipPrefilledInputs.SetToolTip(txtCertLocation, Resources.Prefill_Inputs_Explanation);
                toolTipPrefilledInputs.SetToolTip(txtPassword, Resources.Prefill_Inputs_Explanation);

                RootCertificateUseExistingDbFileForImport = true;
                existingConnectRoot = connectCertificate;
            }
        }

        /// <summary>
        /// Marks cloud link in use only when the application config holds a non-empty broker
        /// address; otherwise UsingCloudLink and MsApiTokenCert keep their defaults.
        /// </summary>
        private async Task ConfigureUiForCloudLinkAsync(string connectionString)
        {
            var cloudLinkBrokerAddr = await SQLHelper.GetApplicationConfigFromDbAsync(connectionString, "cloudLinkBrokerAddr");

            if (string.IsNullOrEmpty(cloudLinkBrokerAddr))
            {
                return;
            }

            // Reads the active server token certificate, decrypting it with the database data
            // protector from the shared installer encryptor.
            MsApiTokenCert = await SQLHelper.FetchActiveCertificateContentAsync(connectionString, false, ComponentType.ManagementServer, CertificateType.server, Dratavo.Connect.Common.Certificate.Protocol.MsApiToken, BaseInstallForm.InstallerEncryptor.DatabaseDataProtector);
            UsingCloudLink = true;
        }

        private void BtnBrowse_Click(object sender, System.EventArgs e)
        {
            var openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Title = Resources.Certificate_Import_Title;
            openFileDialog1.Filter = CertPrivateKeyPasswordProtectedExtensionFilter;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Reset runs first because it empties txtCertLocation when prefilled; setting the
                // text afterwards keeps the newly chosen path.
                ResetUseExistingFileSettings();
                txtCertLocation.Text = openFileDialog1.FileName;
            }
        }

        private void BtnBrowseForExport_Click(System.Object sender, System.EventArgs e)
        {
            var openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Title = Resources.Certificate_Export_Title;
            openFileDialog1.Filter = CertPrivateKeyPasswordProtectedExtensionFilter;
            // Export targets a file that may not exist yet, so the dialog accepts a new name.
            openFileDialog1.CheckFileExists = false;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Choosing an export path also drops any prefilled import state.
                ResetUseExistingFileSettings();
                txtCertLocationForExport.Text = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Switching radio buttons raises CheckedChanged on both buttons, so this handler and the
        /// next one can both run for a single click.
        /// </summary>
        private void RbImport_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            UpdateWidgetsEnabled();
            ResetUseExistingFileSettings();
        }

        private void RbGenerate_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            UpdateWidgetsEnabled();
            ResetUseExistingFileSettings();
        }

        private void ChkExport_CheckedChanged_1(System.Object sender, System.EventArgs e)
        {
            UpdateWidgetsEnabled();
            ResetUseExistingFileSettings();
        }

        /// <summary>
        /// Enables exactly one group: import inputs when import is checked, otherwise the export
        /// checkbox, with export inputs enabled only when it is also ticked. For example, generate
        /// plus unticked export leaves only chkExport enabled.
        /// </summary>
        private void UpdateWidgetsEnabled()
        {
            var importEnabled = false;

            if (rbImport.Checked)
            {
                importEnabled = true;
            }

            btnBrowse.Enabled = importEnabled;
            txtCertLocation.Enabled = importEnabled;
            txtPassword.Enabled = importEnabled;

            chkExport.Enabled = !importEnabled;
            btnBrowseForExport.Enabled = ((!importEnabled) && chkExport.Checked);
            txtCertLocationForExport.Enabled = ((!importEnabled) && chkExport.Checked);
            txtPasswordForExport.Enabled = ((!importEnabled) && chkExport.Checked);
        }

        /// <summary>
        /// Clears the prefilled inputs and tooltips only if they are still in prefilled state, so a
        /// path the user typed is not wiped; the flag ends false either way.
        /// </summary>
        private void ResetUseExistingFileSettings()
        {
            if (RootCertificateUseExistingDbFileForImport)
            {
                txtCertLocation.Text = string.Empty;
                txtPassword.Text = string.Empty;
                toolTipPrefilledInputs.SetToolTip(txtCertLocation, null);
                toolTipPrefilledInputs.SetToolTip(txtPassword, null);
                existingConnectRoot = null;
            }

            RootCertificateUseExistingDbFileForImport = false;
        }

        /// <summary>
        /// Returns false, keeping the user on this screen, when validation fails, the export
        /// password is rejected, or the user declines a certificate warning.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            var configs = InstallerConfigs;

            // These outputs are cleared first so a choice saved on an earlier Next does not carry
            // over when a different option is picked now.
            configs.RootCertificateFilePath = null;
            configs.RootCertificatePassword = null;
            configs.ImportedRootCertificatePfx = null;

            CertificateValidationResult? certificateValidationResult = null;
            // The literal must match the placeholder set in PrepopulateFromDbAsync. If the two
            // differ, or the location box no longer holds the prefilled path, the prefilled state
            // is dropped on every Next.
            if (RootCertificateUseExistingDbFileForImport
                && (txtPassword.Text != "PASSWORD PLACEHOLDER" || txtCertLocation.Text != existingConnectRoot?.FileName))
            {
                // if the user has previously selected a prefilled cert and has modified the password
                // we need to remove the prefilled tool tip and reset the state
                // we musn't bother asking them to select a new path as they may only want to correct the password

                toolTipPrefilledInputs.SetToolTip(txtCertLocation, null);
                // The location text is kept, so only the password needs re-entering; the request
                // then validates the typed values as an ordinary file import.
                toolTipPrefilledInputs.SetToolTip(txtPassword, null);
                RootCertificateUseExistingDbFileForImport = false;
                existingConnectRoot = null;
            }

            if (rbImport.Checked)
            {
                // Exportable and PersistKeySet keep the private key usable and stored after load;
                // a root must carry a private key and still have at least the configured minimum
                // time left before it expires.
                var request = new CertificateValidationRequest
                {
                    FilePath = txtCertLocation.Text,
                    Password = txtPassword.Text,
                    StorageFlags = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet,
                    MustHavePrivateKey = true,
                    IsCustomRoot = true,
                    MinAllowedRestOfExpirationTime = CertificatesConstants.RootCertMinAllowedRestOfExpirationTime,
                };

                if (RootCertificateUseExistingDbFileForImport)
                {
                    configs.RootCertMode = RootCertificateMode.UseExistingInDb;
                    request.Mode = ServerCertificateMode.LoadFromFileUseExistingInDb;

                    if (existingConnectRoot is not null)
                    {
                        // Passes the stored key length and algorithm along with the prefilled
                        // path, for validation against the existing database certificate.
                        request.CertificateKeyLengthForExistingCertificate = existingConnectRoot.KeyLengthBits;
                        request.KeyAlgorithm = existingConnectRoot.KeyAlgorithm;
                    }
                }
                else
                {
                    configs.RootCertMode = RootCertificateMode.ImportExisting;
                    request.Mode = ServerCertificateMode.LoadFromFile;
                }

                certificateValidationResult = CertificateHelper.ValidateCertificateFile(request);

                if (!certificateValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(certificateValidationResult.Error, request.FilePath);
                    return false;
                }

                // Skipped for the prefilled existing root; for a newly imported root, a token
                // certificate that fails to validate against it makes the wizard show the cloud
                // link certificate step.
                if (!MsApiTokenCert.Cert.IsNullOrEmpty() && UsingCloudLink && !RootCertificateUseExistingDbFileForImport)
                {
                    var validationResult =
                        CertificateHelper.ValidateMsTokenCertificateWithRoot(MsApiTokenCert.Cert, MsApiTokenCert.FileName, certificateValidationResult.X509Certificate2!);
                    if (!validationResult.IsSuccess)
                    {
                        configs.ShouldShowCloudLinkCertificateStep = true;
                    }
                }

                configs.RootCertificatePassword = request.Password;
                configs.ImportedRootCertificatePfx = certificateValidationResult.X509Certificate2;
            }
            else if (chkExport.Checked)
            {
                if (!PasswordRequirements.ValidatePasswordRequirements(txtPasswordForExport.Text, "certificate", out string passwordMessage))
                {
                    MessageBox.Show(passwordMessage);
                    return false;
                }

                configs.RootCertMode = RootCertificateMode.GenerateNewAndExport;

                // Only the path and password are set here; the storage flags and expiry rules used
                // for import are not part of an export request.
                var request = new CertificateValidationRequest
                {
                    FilePath = txtCertLocationForExport.Text,
                    Password = txtPasswordForExport.Text
                };

                certificateValidationResult = CertificateHelper.ValidateCertificateExport(request);

                if (!certificateValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(certificateValidationResult.Error, "");
                    return false;
                }

                configs.RootCertificateFilePath = request.FilePath;
                configs.RootCertificatePassword = request.Password;

                // A newly generated root cannot match the existing token certificate, so with
                // cloud link the follow-up step is always requested on this branch.
                if (UsingCloudLink)
                {
                    configs.ShouldShowCloudLinkCertificateStep = true;
                }
            }
            else
            {
                // Plain generation has no file inputs to check, so certificateValidationResult
                // stays null for the warning check below.
                configs.RootCertMode = RootCertificateMode.GenerateNew;

                if (UsingCloudLink)
                {
                    configs.ShouldShowCloudLinkCertificateStep = true;
                }
            }

            // This flag is set before the warning prompt, so it is already true if the user
            // answers No and the method returns false.
            RootCertificateIsDefined = true;
            configs.RootCertificateTrustStoreCleanUp = cbCleanTrustStore.Checked;

            // Returns true if there is no warning to show; otherwise the result is the user's Yes
            // or No answer in the warning dialog.
            return !CertificateWarningsUi.TryGetWarningMessage(Resources.ResourceManager.GetString, out var message, out var title, certificateValidationResult)
                || MessageBox.Show(message!, title!, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        /// <summary>
        /// Maps a validation error to a message and title; an error not in the map falls back to a
        /// generic invalid certificate message with no title.
        /// </summary>
        private void DisplayErrorMessage(CertificateValidationError error, string filePath = "")
        {
            // Only the FileNotFound entry uses the formatted path, for example the chosen import
            // path filled into the not-found text; export errors pass an empty path.
            string importFileMessage = string.Format(Resources.Certificate_ImportFileNotFound_Error, filePath);
            var errorMap = new Dictionary<CertificateValidationError, (string, string)>
            {
                { CertificateValidationError.FilePathNotSpecified, (Resources.Certificate_ImportFileNameBlank_Error, Resources.Certificate_FileNotFound_Title) },
                { CertificateValidationError.FileNotFound, (importFileMessage, Resources.Certificate_FileNotFound_Title) },
                { CertificateValidationError.PrivateKeyMissing, (Resources.Certificate_InvalidPrivateKey_Error, Resources.Certificate_InvalidPrivateKey_Title) },
                { CertificateValidationError.PrivateKeyNotPasswordProtected, (Resources.Certificate_PrivateKeyNotProtected, Resources.Certificate_VerificationFailed_Title) },
                { CertificateValidationError.CantVerifyX509CertificateChain, (Resources.Certificate_VerificationFailed_Error, Resources.Certificate_VerificationFailed_Title) },
                { CertificateValidationError.Expired, (Resources.Certificate_HasExpired, Resources.Certificate_VerificationFailed_Title) },
                { CertificateValidationError.ExpiresLessThanAllowedAge, (Resources.Certificate_WillExpireTooSoon, Resources.Certificate_VerificationFailed_Title) },
                { CertificateValidationError.NotYetValid, (Resources.Certificate_NotYetValid, Resources.Certificate_VerificationFailed_Title) },
                { CertificateValidationError.LacksBasicConstraintForCertificateSigning, (Resources.Certificate_LacksCaSigningConstraint, Resources.Certificate_VerificationFailed_Title) },
                { CertificateValidationError.CryptographicException, ("The certificate could not be opened.", Resources.Certificate_InvalidCertificate) },
                { CertificateValidationError.UnknownException, ("The file does not appear to be a valid certificate.", Resources.Certificate_InvalidCertificate) },
                { CertificateValidationError.ExportInvalidFilePath, ("Certificate export location is not a valid file path.", "Invalid Path") },
                { CertificateValidationError.ExportPasswordIsMissing, ("A password is required for certificate export.", "Password Required") },
            };

            if (errorMap.ContainsKey(error))
            {
                var (message, title) = errorMap[error];
                MessageBox.Show(message, title);
            }
            else
            {
                MessageBox.Show(Resources.Certificate_InvalidCertificate);
            }
        }

        private void BtnViewLog_Click(object sender, System.EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, System.EventArgs e)
        {
            Navigation.Back(this);
        }

        /// <summary>
        /// Navigation advances only after the choices validate and are saved into InstallerConfigs.
        /// </summary>
        private void BtnNext_Click(object sender, System.EventArgs e)
        {
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, System.EventArgs e)
        {
            // Exits the whole application only after MaybeExit returns true.
            if (MaybeExit(this))
            {
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Mouse handlers forward to the base form's drag helpers, letting the borderless window be
        /// moved by dragging.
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
        /// Disposes the designer container, which also owns the tooltip, before the base form is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout: localized resources supply positions and text, and the designer
        /// marks rbImport and cbCleanTrustStore as checked, values that the Instance property then
        /// overrides on first creation.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Certificates));
            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            lblCertLocation = new Label();
            lblInfo = new Label();
            txtCertLocation = new TextBox();
            btnBrowse = new Button();
            txtPassword = new TextBox();
            label1 = new Label();
            rbImport = new RadioButton();
            rbGenerate = new RadioButton();
            label2 = new Label();
            label3 = new Label();
            chkExport = new CheckBox();
            txtPasswordForExport = new TextBox();
            label4 = new Label();
            btnBrowseForExport = new Button();
            txtCertLocationForExport = new TextBox();
            label5 = new Label();
            label6 = new Label();
            label7 = new Label();
            cbCleanTrustStore = new CheckBox();
            lblRemotePaUpdate = new Label();
            toolTipPrefilledInputs = new ToolTip(components);
            SuspendLayout();
            // 
            // btnViewLog
            // 
            btnViewLog.BackColor = System.Drawing.Color.White;
            btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnViewLog, "btnViewLog");
            btnViewLog.ForeColor = System.Drawing.Color.SteelBlue;
            btnViewLog.Name = "btnViewLog";
            btnViewLog.UseVisualStyleBackColor = true;
            btnViewLog.Click += BtnViewLog_Click;
            // 
            // btnCancel
            // 
            btnCancel.BackColor = System.Drawing.Color.White;
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += BtnCancel_Click;
            // 
            // btnBack
            // 
            btnBack.BackColor = System.Drawing.Color.White;
            btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = false;
            btnBack.Click += BtnBack_Click;
            // 
            // btnNext
            // 
            btnNext.BackColor = System.Drawing.Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = System.Drawing.Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = false;
            btnNext.Click += BtnNext_Click;
            // 
            // lblCertLocation
            // 
            resources.ApplyResources(lblCertLocation, "lblCertLocation");
            lblCertLocation.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            lblCertLocation.Name = "lblCertLocation";
            // 
            // lblInfo
            // 
            resources.ApplyResources(lblInfo, "lblInfo");
            lblInfo.BackColor = System.Drawing.SystemColors.HighlightText;
            lblInfo.Name = "lblInfo";
            // 
            // txtCertLocation
            // 
            resources.ApplyResources(txtCertLocation, "txtCertLocation");
            txtCertLocation.Name = "txtCertLocation";
            // 
            // btnBrowse
            // 
            btnBrowse.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(btnBrowse, "btnBrowse");
            btnBrowse.FlatAppearance.BorderSize = 0;
            btnBrowse.ForeColor = System.Drawing.Color.White;
            btnBrowse.Name = "btnBrowse";
            btnBrowse.UseVisualStyleBackColor = false;
            btnBrowse.Click += BtnBrowse_Click;
            // 
            // txtPassword
            // 
            resources.ApplyResources(txtPassword, "txtPassword");
            txtPassword.Name = "txtPassword";
            txtPassword.UseSystemPasswordChar = true;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            label1.Name = "label1";
            // 
            // rbImport
            // 
            resources.ApplyResources(rbImport, "rbImport");
            rbImport.BackColor = System.Drawing.SystemColors.ControlLightLight;
            rbImport.Checked = true;
            rbImport.Name = "rbImport";
            rbImport.TabStop = true;
            rbImport.UseVisualStyleBackColor = false;
            rbImport.CheckedChanged += RbImport_CheckedChanged;
            // 
            // rbGenerate
            // 
            resources.ApplyResources(rbGenerate, "rbGenerate");
            rbGenerate.BackColor = System.Drawing.SystemColors.ControlLightLight;
            rbGenerate.Name = "rbGenerate";
            rbGenerate.UseVisualStyleBackColor = false;
            rbGenerate.CheckedChanged += RbGenerate_CheckedChanged;
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            label3.Name = "label3";
            // 
            // chkExport
            // 
            resources.ApplyResources(chkExport, "chkExport");
            chkExport.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            chkExport.Name = "chkExport";
            chkExport.UseVisualStyleBackColor = false;
            chkExport.CheckedChanged += ChkExport_CheckedChanged_1;
            // 
            // txtPasswordForExport
            // 
            resources.ApplyResources(txtPasswordForExport, "txtPasswordForExport");
            txtPasswordForExport.Name = "txtPasswordForExport";
            txtPasswordForExport.UseSystemPasswordChar = true;
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            label4.Name = "label4";
            // 
            // btnBrowseForExport
            // 
            btnBrowseForExport.BackColor = System.Drawing.Color.LightSeaGreen;
            btnBrowseForExport.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBrowseForExport, "btnBrowseForExport");
            btnBrowseForExport.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            btnBrowseForExport.Name = "btnBrowseForExport";
            btnBrowseForExport.UseVisualStyleBackColor = false;
            btnBrowseForExport.Click += BtnBrowseForExport_Click;
            // 
            // txtCertLocationForExport
            // 
            resources.ApplyResources(txtCertLocationForExport, "txtCertLocationForExport");
            txtCertLocationForExport.Name = "txtCertLocationForExport";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.BackColor = System.Drawing.Color.White;
            label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            label7.ForeColor = System.Drawing.Color.Orange;
            label7.Name = "label7";
            // 
            // cbCleanTrustStore
            // 
            resources.ApplyResources(cbCleanTrustStore, "cbCleanTrustStore");
            cbCleanTrustStore.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            cbCleanTrustStore.Checked = true;
            cbCleanTrustStore.CheckState = CheckState.Checked;
            cbCleanTrustStore.Name = "cbCleanTrustStore";
            cbCleanTrustStore.UseVisualStyleBackColor = false;
            // 
            // lblRemotePaUpdate
            // 
            resources.ApplyResources(lblRemotePaUpdate, "lblRemotePaUpdate");
            lblRemotePaUpdate.BackColor = System.Drawing.SystemColors.HighlightText;
            lblRemotePaUpdate.ForeColor = System.Drawing.Color.Orange;
            lblRemotePaUpdate.Name = "lblRemotePaUpdate";
            // 
            // Certificates
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackgroundImage = Resources.installer_background;
            resources.ApplyResources(this, "$this");
            Controls.Add(lblRemotePaUpdate);
            Controls.Add(cbCleanTrustStore);
            Controls.Add(label6);
            Controls.Add(txtPasswordForExport);
            Controls.Add(label4);
            Controls.Add(btnBrowseForExport);
            Controls.Add(txtCertLocationForExport);
            Controls.Add(label5);
            Controls.Add(chkExport);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(rbGenerate);
            Controls.Add(label7);
            Controls.Add(rbImport);
            Controls.Add(txtPassword);
            Controls.Add(label1);
            Controls.Add(btnBrowse);
            Controls.Add(txtCertLocation);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            Controls.Add(lblCertLocation);
            Controls.Add(lblInfo);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "Certificates";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
