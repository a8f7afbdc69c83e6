/*
 * Drives the installer screen where the file store's HTTPS root and server certificates are chosen
 * in one of four ways: from the machine's default, from a root file that generates the HTTPS
 * certificate, from a root file plus an HTTPS file, or by thumbprints from the Windows stores. On
 * update runs, the inputs are prefilled from the saved CertificatesToImport entries and, once the
 * form loads, from the certificate records the installed file store keeps in its database.
 * Prefilled file inputs set per-certificate reuse flags, which later edits, browsing or switching
 * options clear. Pressing Next validates the chosen certificates, rewrites the shared
 * CertificatesToImport list and may ask the user to confirm warnings before navigation moves on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Certificate.Validation;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Only one instance exists, reached through Instance, so values typed here survive Back and
    /// Next navigation between screens.
    /// </summary>
    public class CertificatesFsHttp : BaseInstallForm
    {
        /// <summary>
        /// Static Serilog logger tagged with this type; it records prefill problems and every
        /// message box text.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(typeof(CertificatesFsHttp));

        /// <summary>
        /// Created lazily by the Instance getter; the private constructor keeps other code from
        /// making a second copy.
        /// </summary>
        private static CertificatesFsHttp instance;

        /// <summary>
        /// True while the HTTPS file inputs still show the database record's file name and the
        /// fixed marker password, so the stored file is reused instead of reading a new one.
        /// </summary>
        private bool HttpCertificateUseExistingDbFileForImport;
        /// <summary>
        /// Database record behind the HTTPS prefill; supplies the key length and algorithm attached
        /// to the validation request.
        /// </summary>
        private CertificateInstallerDto existingHttpServer;
        /// <summary>
        /// Same reuse flag as the HTTPS one, but for the custom root file inputs.
        /// </summary>
        private bool RootCertificateUseExistingDbFileForImport;
        /// <summary>
        /// Database record behind the root prefill; supplies the key details for the root
        /// validation request.
        /// </summary>
        private CertificateInstallerDto existingHttpRoot;

        /// <summary>
        /// Owns both ToolTip components and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private Label lblInfo;
        private Label lblCertLocation;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private TextBox txtRootLocation;
        private Button btnBrowseRootBrowse;
        private TextBox txtRootPassword;
        private Label label1;
        private Label label6;
        private RadioButton rbLoadCaFromFileAndGenerate;
        private RadioButton rbLoadCaAndHttpsFromFile;
        private TextBox txtCustomRootPassword;
        private Label label2;
        private TextBox txtCustomRootLocation;
        private Label label3;
        private TextBox txtHttpCertPassword;
        private Label label4;
        private TextBox txtHttpCertLocation;
        private Label label5;
        private Panel pGenerateFromRoot;
        private Panel pCustomCerts;
        private RadioButton rbCaFromMs;
        private Button button2;
        private Button button1;
        private ToolTip toolTip1;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private RadioButton rbLoadCaAndHttpsFromStore;
        private Panel pLoadFromStore;
        private TextBox txtHttpRootCertThumbprint;
        private TextBox txtHttpCertThumbprint;
        private Label label7;
        private Label label8;
        private ToolTip toolTipPrefilledInputs;

        /// <summary>
        /// Each access may refresh the screen: on a version update it reloads choices from the
        /// saved config, and it always syncs panel visibility without clearing reuse flags.
        /// </summary>
        internal static CertificatesFsHttp Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CertificatesFsHttp();
                }

                if (InstallerConfigs.SetupMethod == InstallMode.UpdateVersion)
                {
                    instance.PrefillFromConfig();
                }

                instance.RbCertificateFlowChanged_KeepUseExistingFileSetting();
                return instance;
            }
        }

        /// <summary>
        /// All three option panels are moved to the same spot, so only their Visible flags decide
        /// which set of inputs shows. The database prefill is hooked to Load, so it runs when the
        /// form is first shown, after the Instance getter's config prefill.
        /// </summary>
        private CertificatesFsHttp()
        {
            InitializeComponent();

            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            StyleButton(btnBrowseRootBrowse, ButtonTypeEnum.OTHER);
            pGenerateFromRoot.Location = pCustomCerts.Location;
            pLoadFromStore.Location = pCustomCerts.Location;
            Load += PrefillForUpdateAsync;
        }

        /// <summary>
        /// Async void event handler, so every failure is caught and logged here rather than
        /// escaping. Values it sets overwrite any set earlier by PrefillFromConfig. The wait cursor
        /// is reset in finally on all exit paths, including the early returns.
        /// </summary>
        private async void PrefillForUpdateAsync(object sender, EventArgs eventArgs)
        {
            if (!InstallerConfigs.SetupMethod.IsUpdate())
            {
                return;
            }

            try
            {
                Cursor = Cursors.WaitCursor;

                var fsConnectionString = InstallerConfigs.GetConnectionStringFromConfig("DratavoConnectFileStoreService").Item1;
                // Sets up the shared InstallerEncryptor from the installed file store before that
                // encryptor is passed to the certificate query below.
                InstallerExtras.UseEncryptionKeysFromInstalledFs(InstallerConfigs, BaseInstallForm.InstallerEncryptor);

                var existing = await CertificateHelper.GetConnectCertificatesForComponentAsync(
                    fsConnectionString,
                    ComponentType.FileStoreService,
                    BaseInstallForm.InstallerEncryptor);
                if (existing.Count == 0)
                {
                    Log.Warning("Http Certificates not found in DB. Can't pre-populate the inputs");
                    return;
                }

                // Only HTTP-protocol records count; the first root and first server record among
                // them are taken, and a missing server record is allowed.
                var httpsCertConfigs = existing.Where(x => x.Protocol == Protocol.Http);
                var rootCert = httpsCertConfigs.FirstOrDefault(x => x.CertificateType == CertificateType.root);
                var httpsCert = httpsCertConfigs.FirstOrDefault(x => x.CertificateType == CertificateType.server);

                if (rootCert == null)
                {
                    Log.Warning("Http Root Certificate not found in DB. Can't pre-populate the inputs");
                    return;
                }

                if (rootCert.CertificateSource == CertificateSource.File)
                {
                    if (httpsCert != null && httpsCert.CertificateSource == CertificateSource.File)
                    {
                        // Checking the radio fires RbCertificateFlowChanged, which resets the
                        // reuse flags; the flags are set only after this, so that reset does not
                        // undo them.
                        rbLoadCaAndHttpsFromFile.Checked = true;
                        if (!string.IsNullOrWhiteSpace(httpsCert.FileName))
                        {
                            txtHttpCertLocation.Text = httpsCert.FileName;
                            // The real password is not shown; ValidateAndSaveChoices compares the
                            // box with this exact marker text to tell whether the user retyped it.
                            txtHttpCertPassword.Text = "PASSWORD PLACEHOLDER";

                            toolTipPrefilledInputs.SetToolTip(txtHttpCertLocation, Resources.Prefill_Inputs_Explanation);
                            toolTipPrefilledInputs.SetToolTip(txtHttpCertPassword, Resources.Prefill_Inputs_Explanation);

                            HttpCertificateUseExistingDbFileForImport = true;
                            this.existingHttpServer = httpsCert;
                        }
                    }
                    else
                    {
                        // Root comes from a file but no file-based server record exists, so the
                        // generate-from-root option is chosen; its inputs are left empty.
                        rbLoadCaFromFileAndGenerate.Checked = true;
                    }

                    if (!string.IsNullOrWhiteSpace(rootCert.FileName))
                    {
                        txtCustomRootLocation.Text = rootCert.FileName;
                        txtCustomRootPassword.Text = "PASSWORD PLACEHOLDER";

                        toolTipPrefilledInputs.SetToolTip(txtCustomRootLocation, Resources.Prefill_Inputs_Explanation);
                        toolTipPrefilledInputs.SetToolTip(txtCustomRootPassword, Resources.Prefill_Inputs_Explanation);

                        this.RootCertificateUseExistingDbFileForImport = true;
                        this.existingHttpRoot = rootCert;
                    }
                }
                else if (rootCert.CertificateSource == CertificateSource.TrustStore)
                {
                    // Store records are matched by thumbprint, so no reuse flags are set on this
                    // path. A missing server record leaves the HTTPS thumbprint box empty.
                    rbLoadCaAndHttpsFromStore.Checked = true;
                    txtHttpRootCertThumbprint.Text = rootCert.Thumbprint ?? string.Empty;
                    txtHttpCertThumbprint.Text = httpsCert?.Thumbprint ?? string.Empty;

                    toolTipPrefilledInputs.SetToolTip(txtHttpRootCertThumbprint, Resources.Prefill_Inputs_Explanation);
                    toolTipPrefilledInputs.SetToolTip(txtHttpCertThumbprint, Resources.Prefill_Inputs_Explanation);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Could not pre-fill FS certificates form");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The generate option's root must carry a private key, so the dialog offers the
        /// password-protected key formats.
        /// </summary>
        private void BtnRootBrowse_Click(object sender, EventArgs e)
        {
            AskFileLocationFor(txtRootLocation, needCertWithPrivateKey: true);
        }

        /// <summary>
        /// A custom root only needs its public certificate, so the dialog offers the formats
        /// without a private key.
        /// </summary>
        private void BtnCustomRootBrowse_Click(object sender, EventArgs e)
        {
            AskFileLocationFor(txtCustomRootLocation, needCertWithPrivateKey: false);
        }

        private void BtnHttpCertBrowse_Click(object sender, EventArgs e)
        {
            AskFileLocationFor(txtHttpCertLocation, needCertWithPrivateKey: true);
        }

        /// <summary>
        /// On Cancel nothing changes. On OK both reuse flags are dropped and both prefilled file
        /// pairs are emptied, even when only one file was browsed for, and then the chosen path is
        /// written into the target box.
        /// </summary>
        private void AskFileLocationFor(TextBox targetControl, bool needCertWithPrivateKey)
        {
            var openFileDialog = new OpenFileDialog
            {
                Title = Resources.Certificate2_Import_Title,
                Filter = needCertWithPrivateKey ? CertPrivateKeyPasswordProtectedExtensionFilter : CertNoPrivateKeyExtensionFilter
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                ResetUseExistingFileSetting();
                targetControl.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Returns true only when the selected option's certificates pass validation and any
        /// warnings are accepted. Each branch starts by clearing the shared list, so the saved
        /// choices always match the current option; a failed validation returns false and leaves
        /// the list empty or partly filled.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            var certsToImport = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS].CertificatesToImport;

            // Typing a new password or path drops reuse for that certificate only. Root and HTTPS
            // are decided independently, and the stored key details are no longer passed for it.
            if (RootCertificateUseExistingDbFileForImport
                && (txtCustomRootPassword.Text != "PASSWORD PLACEHOLDER" || txtCustomRootLocation.Text != existingHttpRoot?.FileName))
            {
                toolTipPrefilledInputs.SetToolTip(txtCustomRootLocation, null);
                toolTipPrefilledInputs.SetToolTip(txtCustomRootPassword, null);
                RootCertificateUseExistingDbFileForImport = false;
                existingHttpRoot = null;
            }

            // Each stays null when its certificate is not validated, for example both in the
            // default option, and the warning check at the end receives them as they are.
            CertificateValidationResult httpRootCertValidationResult = null;
            CertificateValidationResult httpCertValidationResult = null;

            if (HttpCertificateUseExistingDbFileForImport
                && (txtHttpCertPassword.Text != "PASSWORD PLACEHOLDER" || txtHttpCertLocation.Text != existingHttpServer?.FileName))
            {
                toolTipPrefilledInputs.SetToolTip(txtHttpCertLocation, null);
                toolTipPrefilledInputs.SetToolTip(txtHttpCertPassword, null);
                HttpCertificateUseExistingDbFileForImport = false;
                existingHttpServer = null;
            }

            if (rbLoadCaFromFileAndGenerate.Checked)
            {
                certsToImport.Clear(); // Important; Can go back from any choice.

                // Generating needs the root's private key and at least the configured remaining
                // lifetime, checked against the file and password as typed.
                var rootCertValidationRequest = new CertificateValidationRequest
                {
                    Mode = ServerCertificateMode.UseCustomRootCert,
                    FilePath = txtRootLocation.Text,
                    Password = txtRootPassword.Text,
                    IsCustomRoot = true,
                    SkipBinding = true,
                    MustHavePrivateKey = true,
                    MinAllowedRestOfExpirationTime = CertificatesConstants.RootCertMinAllowedRestOfExpirationTime
                };

                httpRootCertValidationResult = CertificateHelper.ValidateCertificateFile(rootCertValidationRequest);

                if (!httpRootCertValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(httpRootCertValidationResult.Error, Resources.Fs_certificates_Root);
                    return false;
                }

                certsToImport.Add(rootCertValidationRequest);

                // Second entry from the same root file, marked non-root with Mode Root;
                // PrefillFromConfig uses that Mode to recognise this option when it rebuilds the
                // screen.
                CertificateImportAndBindInfo requestedHttpCertAction = new()
                {
                    Mode = ServerCertificateMode.Root,
                    FilePath = txtRootLocation.Text,
                    Password = txtRootPassword.Text,
                    IsCustomRoot = false,
                    SkipBinding = true
                };
                certsToImport.Add(requestedHttpCertAction);
            }
            else if (rbLoadCaAndHttpsFromFile.Checked)
            {
                certsToImport.Clear(); // Important; Can go back from any choice.

                var rootCertValidationRequest = new CertificateValidationRequest
                {
                    Mode = RootCertificateUseExistingDbFileForImport ? ServerCertificateMode.LoadFromFileUseExistingInDb : ServerCertificateMode.UseCustomRootCert,
                    FilePath = txtCustomRootLocation.Text,
                    Password = txtCustomRootPassword.Text,
                    IsCustomRoot = true,
                    SkipBinding = true,
                    MustHavePrivateKey = false
                };

                // When a database record is still held, its key length and algorithm go along with
                // the request.
                if (existingHttpRoot != null)
                {
                    rootCertValidationRequest.CertificateKeyLengthForExistingCertificate = existingHttpRoot.KeyLengthBits;
                    rootCertValidationRequest.KeyAlgorithm = existingHttpRoot.KeyAlgorithm;
                }

                // Root must be validated first, because its X509Certificate2 becomes
                // RootToValidateAgainst for the HTTPS request.
                httpRootCertValidationResult = CertificateHelper.ValidateCertificateFile(rootCertValidationRequest);

                if (!httpRootCertValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(httpRootCertValidationResult.Error, Resources.Fs_certificates_Root);
                    return false;
                }

                certsToImport.Add(rootCertValidationRequest);

                var requestedHttpCertAction = new CertificateValidationRequest
                {
                    Mode = HttpCertificateUseExistingDbFileForImport ? ServerCertificateMode.LoadFromFileUseExistingInDb : ServerCertificateMode.UseCustomRootCert,
                    FilePath = txtHttpCertLocation.Text,
                    Password = txtHttpCertPassword.Text,
                    IsCustomRoot = false,
                    SkipBinding = true,
                    MustHavePrivateKey = true,
                    RootToValidateAgainst = httpRootCertValidationResult.X509Certificate2
                };

                if (existingHttpServer != null)
                {
                    requestedHttpCertAction.CertificateKeyLengthForExistingCertificate = existingHttpServer.KeyLengthBits;
                    requestedHttpCertAction.KeyAlgorithm = existingHttpServer.KeyAlgorithm;
                }

                httpCertValidationResult = CertificateHelper.ValidateCertificateFile(requestedHttpCertAction);

                if (!httpCertValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(httpCertValidationResult.Error, Resources.Fs_certificates_CustomHttps);
                    return false;
                }

                certsToImport.Add(requestedHttpCertAction);
            }
            else if (rbLoadCaAndHttpsFromStore.Checked)
            {
                certsToImport.Clear(); // Important; Can go back from any choice.

                // Only the HTTPS thumbprint is checked for blank here; a blank root thumbprint is
                // left to the store validation to reject.
                if (string.IsNullOrWhiteSpace(txtHttpCertThumbprint.Text))
                {
                    MessageBox.Show(Resources.Certificate2_EmptyThumbprint_Error, Resources.Certificate2_EmptyThumbprint_Title);
                    return false;
                }

                var rootCertValidationRequest = new CertificateValidationRequest
                {
                    Mode = ServerCertificateMode.LoadFromFile,
                    CertHash = txtHttpRootCertThumbprint.Text,
                    IsCustomRoot = true,
                    SkipBinding = true,
                    MustHavePrivateKey = false,
                    SkipPasswordValidation = true,
                };

                // The root is looked up in the trusted root store and the HTTPS certificate in the
                // personal store, and the HTTPS one is checked against the root that was found.
                httpRootCertValidationResult = CertificateHelper.ValidateCertificateFromStore(rootCertValidationRequest, StoreName.Root);

                if (!httpRootCertValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(httpRootCertValidationResult.Error, Resources.Fs_certificates_Root);
                    return false;
                }

                certsToImport.Add(rootCertValidationRequest);

                var httpsCertValidationRequest = new CertificateValidationRequest
                {
                    Mode = ServerCertificateMode.LoadFromFile,
                    CertHash = txtHttpCertThumbprint.Text,
                    IsCustomRoot = false,
                    SkipBinding = true,
                    MustHavePrivateKey = true,
                    SkipPasswordValidation = true,
                    RootToValidateAgainst = httpRootCertValidationResult.X509Certificate2
                };

                httpCertValidationResult = CertificateHelper.ValidateCertificateFromStore(httpsCertValidationRequest, StoreName.My);
                if (!httpCertValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(httpCertValidationResult.Error, Resources.Fs_certificates_CustomHttps);
                    return false;
                }

                certsToImport.Add(httpsCertValidationRequest);
            }
            else
            {
                // Default option: nothing is validated here, and two entries are saved, a
                // preloaded root and an HTTPS certificate taken from it.
                certsToImport.Clear(); // Important; Can go back from any choice.

                CertificateImportAndBindInfo requestedRootCertAction = new()
                {
                    Mode = ServerCertificateMode.UsePreLoaded,
                    IsCustomRoot = true
                };

                certsToImport.Add(requestedRootCertAction);

                CertificateImportAndBindInfo requestedHttpCertAction = new()
                {
                    Mode = ServerCertificateMode.UseRootCert
                };
                certsToImport.Add(requestedHttpCertAction);
            }

            // If TryGetWarningMessage finds no warning in either result the choices are accepted
            // at once; otherwise the user accepts them only by answering Yes.
            return !CertificateWarningsUi.TryGetWarningMessage(
                    Resources.ResourceManager.GetString, out var warningMessage, out var warningTitle, httpCertValidationResult, httpRootCertValidationResult) ||
                MessageBox.Show(warningMessage, warningTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        /// <summary>
        /// Known errors are mapped through FsCertValidationErrorMap to a resource string formatted
        /// with the certificate's display name; an unmapped error falls back to a generic
        /// invalid-certificate message.
        /// </summary>
        private void DisplayErrorMessage(CertificateValidationError error, string certificateName)
        {
            var successErrorMessage = InstallerUiConstants.FsCertValidationErrorMap.TryGetValue(error, out var resource) ? string.Format(Resources.ResourceManager.GetString(resource), certificateName) : Resources.Certificate_InvalidCertificate;
            MessageBoxShow(successErrorMessage);
        }

        /// <summary>
        /// Handles CheckedChanged for all four radios; it fires for the button losing its check as
        /// well as the one gaining it, and also when code sets Checked.
        /// </summary>
        private void RbCertificateFlowChanged(object sender, EventArgs e)
        {
            RbCertificateFlowChanged_KeepUseExistingFileSetting();
            ResetUseExistingFileSetting();
        }

        /// <summary>
        /// Shows only the panel of the checked option; with the default option checked all three
        /// panels are hidden.
        /// </summary>
        private void RbCertificateFlowChanged_KeepUseExistingFileSetting()
        {
            pCustomCerts.Visible = rbLoadCaAndHttpsFromFile.Checked;
            pGenerateFromRoot.Visible = rbLoadCaFromFileAndGenerate.Checked;
            pLoadFromStore.Visible = rbLoadCaAndHttpsFromStore.Checked;
        }

        /// <summary>
        /// Both reuse flags are always cleared, but the boxes and tooltips are emptied only for
        /// certificates that were still flagged, so typed values that did not come from the
        /// database stay.
        /// </summary>
        private void ResetUseExistingFileSetting()
        {
            // If previously prefilled from DB
            //                then     user has changed something
            //                then     this already imported DB setting is no longer valid action
            //                then     must clear back to normal mode with empty inputs
            if (HttpCertificateUseExistingDbFileForImport)
            {
                txtHttpCertLocation.Text = string.Empty;
                txtHttpCertPassword.Text = string.Empty;
                toolTipPrefilledInputs.SetToolTip(txtHttpCertLocation, null);
                toolTipPrefilledInputs.SetToolTip(txtHttpCertPassword, null);
            }

            if (RootCertificateUseExistingDbFileForImport)
            {
                txtCustomRootLocation.Text = string.Empty;
                txtCustomRootPassword.Text = string.Empty;
                toolTipPrefilledInputs.SetToolTip(txtCustomRootLocation, null);
                toolTipPrefilledInputs.SetToolTip(txtCustomRootPassword, null);
            }

            HttpCertificateUseExistingDbFileForImport = false;
            RootCertificateUseExistingDbFileForImport = false;
        }

        #region Double-standard form code, seems like

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        /// <summary>
        /// Navigation proceeds only when validation passes and any warning has been accepted.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        /// <summary>
        /// MaybeExit decides whether to quit; the application closes only when it returns true.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The form has no border, so these three handlers pass mouse events to the base class's
        /// drag helpers to let the user move the window.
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
        /// Every message shown to the user is also written to the log.
        /// </summary>
        private void MessageBoxShow(string message)
        {
            Log.Information("message box: {Message}", message);
            MessageBox.Show(message);
        }
        #endregion

        /// <summary>
        /// Rebuilds the screen from the saved CertificatesToImport entries. Both a root entry
        /// (IsCustomRoot) and a non-root entry are required. A non-null CertHash on the non-root
        /// entry means the store option; its Mode marks the generate-from-root and default options;
        /// otherwise the file option is assumed.
        /// </summary>
        private void PrefillFromConfig()
        {
            // The first root entry and the first non-root entry are used; any further entries are
            // ignored.
            var cert1 = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS].CertificatesToImport.FirstOrDefault(x => x.IsCustomRoot);
            var cert2 = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS].CertificatesToImport.FirstOrDefault(x => !x.IsCustomRoot);

            if (cert1 == null || cert2 == null)
            {
                return;
            }

            // CertHash is tested before Mode because store entries use Mode LoadFromFile, which
            // would otherwise fall into the file option at the end.
            if (cert2.CertHash != null)
            {
                rbLoadCaAndHttpsFromStore.Checked = true;
                txtHttpRootCertThumbprint.Text = cert1.CertHash;
                txtHttpCertThumbprint.Text = cert2.CertHash;
            }
            else if (cert2.Mode == ServerCertificateMode.Root)
            {
                rbLoadCaFromFileAndGenerate.Checked = true;
                txtRootLocation.Text = cert1.FilePath;
                txtRootPassword.Text = cert1.Password;
            }
            else if (cert2.Mode == ServerCertificateMode.UseRootCert)
            {
                rbCaFromMs.Checked = true;
            }
            else
            {
                // Any other Mode, such as UseCustomRootCert or LoadFromFileUseExistingInDb, is
                // treated as the root plus HTTPS file option.
                rbLoadCaAndHttpsFromFile.Checked = true;
                txtHttpCertLocation.Text = cert2.FilePath;
                txtHttpCertPassword.Text = cert2.Password;
                txtCustomRootLocation.Text = cert1.FilePath;
                txtCustomRootPassword.Text = cert1.Password;
            }
        }

        /// <summary>
        /// Releases the tooltip components held in components along with the form.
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
        /// Builds and lays out all controls from the form's resource file. rbCaFromMs is checked
        /// before the radio handlers are attached, so the default option starts selected without
        /// firing RbCertificateFlowChanged. button2 and button1 are the custom root and HTTPS
        /// browse buttons.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(CertificatesFsHttp));
            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            lblCertLocation = new Label();
            lblInfo = new Label();
            txtRootLocation = new TextBox();
            btnBrowseRootBrowse = new Button();
            txtRootPassword = new TextBox();
            label1 = new Label();
            label6 = new Label();
            rbLoadCaFromFileAndGenerate = new RadioButton();
            rbLoadCaAndHttpsFromFile = new RadioButton();
            txtCustomRootPassword = new TextBox();
            label2 = new Label();
            txtCustomRootLocation = new TextBox();
            label3 = new Label();
            txtHttpCertPassword = new TextBox();
            label4 = new Label();
            txtHttpCertLocation = new TextBox();
            label5 = new Label();
            pGenerateFromRoot = new Panel();
            pCustomCerts = new Panel();
            button2 = new Button();
            button1 = new Button();
            rbCaFromMs = new RadioButton();
            toolTip1 = new ToolTip(components);
            pictureBox1 = new PictureBox();
            pictureBox2 = new PictureBox();
            rbLoadCaAndHttpsFromStore = new RadioButton();
            pLoadFromStore = new Panel();
            label7 = new Label();
            label8 = new Label();
            txtHttpRootCertThumbprint = new TextBox();
            txtHttpCertThumbprint = new TextBox();
            toolTipPrefilledInputs = new ToolTip(components);
            pGenerateFromRoot.SuspendLayout();
            pCustomCerts.SuspendLayout();
            ((ISupportInitialize)pictureBox1).BeginInit();
            ((ISupportInitialize)pictureBox2).BeginInit();
            pLoadFromStore.SuspendLayout();
            SuspendLayout();
            // 
            // btnViewLog
            // 
            btnViewLog.BackColor = Color.White;
            btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnViewLog, "btnViewLog");
            btnViewLog.ForeColor = Color.SteelBlue;
            btnViewLog.Name = "btnViewLog";
            btnViewLog.UseVisualStyleBackColor = true;
            btnViewLog.Click += BtnViewLog_Click;
            // 
            // btnCancel
            // 
            btnCancel.BackColor = Color.White;
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += BtnCancel_Click;
            // 
            // btnBack
            // 
            btnBack.BackColor = Color.White;
            btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.ForeColor = SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = false;
            btnBack.Click += BtnBack_Click;
            // 
            // btnNext
            // 
            btnNext.BackColor = Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = false;
            btnNext.Click += BtnNext_Click;
            // 
            // lblCertLocation
            // 
            resources.ApplyResources(lblCertLocation, "lblCertLocation");
            lblCertLocation.BackColor = SystemColors.ButtonHighlight;
            lblCertLocation.Name = "lblCertLocation";
            // 
            // lblInfo
            // 
            resources.ApplyResources(lblInfo, "lblInfo");
            lblInfo.BackColor = SystemColors.HighlightText;
            lblInfo.Name = "lblInfo";
            // 
            // txtRootLocation
            // 
            resources.ApplyResources(txtRootLocation, "txtRootLocation");
            txtRootLocation.Name = "txtRootLocation";
            // 
            // btnBrowseRootBrowse
            // 
            btnBrowseRootBrowse.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(btnBrowseRootBrowse, "btnBrowseRootBrowse");
            btnBrowseRootBrowse.FlatAppearance.BorderSize = 0;
            btnBrowseRootBrowse.ForeColor = Color.White;
            btnBrowseRootBrowse.Name = "btnBrowseRootBrowse";
            btnBrowseRootBrowse.UseVisualStyleBackColor = false;
            btnBrowseRootBrowse.Click += BtnRootBrowse_Click;
            // 
            // txtRootPassword
            // 
            resources.ApplyResources(txtRootPassword, "txtRootPassword");
            txtRootPassword.Name = "txtRootPassword";
            txtRootPassword.UseSystemPasswordChar = true;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.BackColor = SystemColors.ButtonHighlight;
            label1.Name = "label1";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.BackColor = SystemColors.ButtonHighlight;
            label6.Name = "label6";
            // 
            // rbLoadCaFromFileAndGenerate
            // 
            resources.ApplyResources(rbLoadCaFromFileAndGenerate, "rbLoadCaFromFileAndGenerate");
            rbLoadCaFromFileAndGenerate.BackColor = SystemColors.ControlLightLight;
            rbLoadCaFromFileAndGenerate.Name = "rbLoadCaFromFileAndGenerate";
            rbLoadCaFromFileAndGenerate.UseVisualStyleBackColor = false;
            rbLoadCaFromFileAndGenerate.CheckedChanged += RbCertificateFlowChanged;
            // 
            // rbLoadCaAndHttpsFromFile
            // 
            resources.ApplyResources(rbLoadCaAndHttpsFromFile, "rbLoadCaAndHttpsFromFile");
            rbLoadCaAndHttpsFromFile.BackColor = SystemColors.ControlLightLight;
            rbLoadCaAndHttpsFromFile.Name = "rbLoadCaAndHttpsFromFile";
            rbLoadCaAndHttpsFromFile.UseVisualStyleBackColor = false;
            rbLoadCaAndHttpsFromFile.CheckedChanged += RbCertificateFlowChanged;
            // 
            // txtCustomRootPassword
            // 
            resources.ApplyResources(txtCustomRootPassword, "txtCustomRootPassword");
            txtCustomRootPassword.Name = "txtCustomRootPassword";
            txtCustomRootPassword.UseSystemPasswordChar = true;
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.BackColor = SystemColors.ButtonHighlight;
            label2.Name = "label2";
            // 
            // txtCustomRootLocation
            // 
            resources.ApplyResources(txtCustomRootLocation, "txtCustomRootLocation");
            txtCustomRootLocation.Name = "txtCustomRootLocation";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.BackColor = SystemColors.ButtonHighlight;
            label3.Name = "label3";
            // 
            // txtHttpCertPassword
            // 
            resources.ApplyResources(txtHttpCertPassword, "txtHttpCertPassword");
            txtHttpCertPassword.Name = "txtHttpCertPassword";
            txtHttpCertPassword.UseSystemPasswordChar = true;
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.BackColor = SystemColors.ButtonHighlight;
            label4.Name = "label4";
            // 
            // txtHttpCertLocation
            // 
            resources.ApplyResources(txtHttpCertLocation, "txtHttpCertLocation");
            txtHttpCertLocation.Name = "txtHttpCertLocation";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.BackColor = SystemColors.ButtonHighlight;
            label5.Name = "label5";
            // 
            // pGenerateFromRoot
            // 
            pGenerateFromRoot.BackColor = SystemColors.ButtonHighlight;
            pGenerateFromRoot.Controls.Add(lblCertLocation);
            pGenerateFromRoot.Controls.Add(txtRootLocation);
            pGenerateFromRoot.Controls.Add(btnBrowseRootBrowse);
            pGenerateFromRoot.Controls.Add(txtRootPassword);
            pGenerateFromRoot.Controls.Add(label1);
            resources.ApplyResources(pGenerateFromRoot, "pGenerateFromRoot");
            pGenerateFromRoot.Name = "pGenerateFromRoot";
            // 
            // pCustomCerts
            // 
            pCustomCerts.BackColor = SystemColors.ButtonHighlight;
            pCustomCerts.Controls.Add(button2);
            pCustomCerts.Controls.Add(button1);
            pCustomCerts.Controls.Add(txtHttpCertPassword);
            pCustomCerts.Controls.Add(label3);
            pCustomCerts.Controls.Add(label4);
            pCustomCerts.Controls.Add(txtCustomRootLocation);
            pCustomCerts.Controls.Add(txtHttpCertLocation);
            pCustomCerts.Controls.Add(label2);
            pCustomCerts.Controls.Add(label5);
            pCustomCerts.Controls.Add(txtCustomRootPassword);
            resources.ApplyResources(pCustomCerts, "pCustomCerts");
            pCustomCerts.Name = "pCustomCerts";
            // 
            // button2
            // 
            button2.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(button2, "button2");
            button2.FlatAppearance.BorderSize = 0;
            button2.ForeColor = Color.White;
            button2.Name = "button2";
            button2.UseVisualStyleBackColor = false;
            button2.Click += BtnCustomRootBrowse_Click;
            // 
            // button1
            // 
            button1.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(button1, "button1");
            button1.FlatAppearance.BorderSize = 0;
            button1.ForeColor = Color.White;
            button1.Name = "button1";
            button1.UseVisualStyleBackColor = false;
            button1.Click += BtnHttpCertBrowse_Click;
            // 
            // rbCaFromMs
            // 
            rbCaFromMs.BackColor = SystemColors.ControlLightLight;
            resources.ApplyResources(rbCaFromMs, "rbCaFromMs");
            rbCaFromMs.Checked = true;
            rbCaFromMs.Name = "rbCaFromMs";
            rbCaFromMs.TabStop = true;
            rbCaFromMs.UseVisualStyleBackColor = false;
            rbCaFromMs.CheckedChanged += RbCertificateFlowChanged;
            // 
            // pictureBox1
            // 
            pictureBox1.BackColor = SystemColors.Window;
            pictureBox1.Image = Resources.help_icon;
            resources.ApplyResources(pictureBox1, "pictureBox1");
            pictureBox1.Name = "pictureBox1";
            pictureBox1.TabStop = false;
            toolTip1.SetToolTip(pictureBox1, resources.GetString("pictureBox1.ToolTip"));
            // 
            // pictureBox2
            // 
            pictureBox2.BackColor = SystemColors.Window;
            pictureBox2.Image = Resources.help_icon;
            resources.ApplyResources(pictureBox2, "pictureBox2");
            pictureBox2.Name = "pictureBox2";
            pictureBox2.TabStop = false;
            toolTip1.SetToolTip(pictureBox2, resources.GetString("pictureBox2.ToolTip"));
            // 
            // rbLoadCaAndHttpsFromStore
            // 
            resources.ApplyResources(rbLoadCaAndHttpsFromStore, "rbLoadCaAndHttpsFromStore");
            rbLoadCaAndHttpsFromStore.BackColor = SystemColors.ControlLightLight;
            rbLoadCaAndHttpsFromStore.Name = "rbLoadCaAndHttpsFromStore";
            rbLoadCaAndHttpsFromStore.UseVisualStyleBackColor = false;
            rbLoadCaAndHttpsFromStore.CheckedChanged += RbCertificateFlowChanged;
            // 
            // pLoadFromStore
            // 
            pLoadFromStore.BackColor = SystemColors.ButtonHighlight;
            pLoadFromStore.Controls.Add(label7);
            pLoadFromStore.Controls.Add(label8);
            pLoadFromStore.Controls.Add(txtHttpRootCertThumbprint);
            pLoadFromStore.Controls.Add(txtHttpCertThumbprint);
            resources.ApplyResources(pLoadFromStore, "pLoadFromStore");
            pLoadFromStore.Name = "pLoadFromStore";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.BackColor = SystemColors.ButtonHighlight;
            label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.BackColor = SystemColors.ButtonHighlight;
            label8.Name = "label8";
            // 
            // txtHttpRootCertThumbprint
            // 
            resources.ApplyResources(txtHttpRootCertThumbprint, "txtHttpRootCertThumbprint");
            txtHttpRootCertThumbprint.Name = "txtHttpRootCertThumbprint";
            // 
            // txtHttpCertThumbprint
            // 
            resources.ApplyResources(txtHttpCertThumbprint, "txtHttpCertThumbprint");
            txtHttpCertThumbprint.Name = "txtHttpCertThumbprint";
            // 
            // CertificatesFsHttp
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackgroundImage = Resources.installer_background;
            Controls.Add(pLoadFromStore);
            Controls.Add(rbLoadCaAndHttpsFromStore);
            Controls.Add(pGenerateFromRoot);
            Controls.Add(pictureBox2);
            Controls.Add(pictureBox1);
            Controls.Add(rbCaFromMs);
            Controls.Add(rbLoadCaAndHttpsFromFile);
            Controls.Add(rbLoadCaFromFileAndGenerate);
            Controls.Add(label6);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            Controls.Add(lblInfo);
            Controls.Add(pCustomCerts);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "CertificatesFsHttp";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            pGenerateFromRoot.ResumeLayout(false);
            pGenerateFromRoot.PerformLayout();
            pCustomCerts.ResumeLayout(false);
            pCustomCerts.PerformLayout();
            ((ISupportInitialize)pictureBox1).EndInit();
            ((ISupportInitialize)pictureBox2).EndInit();
            pLoadFromStore.ResumeLayout(false);
            pLoadFromStore.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
