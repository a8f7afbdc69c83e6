/*
 * Lets the user choose where the file-store service's HTTPS root and server certificates come
 * from: loaded from the database (the default radio), a root file from which HTTPS files are
 * generated, both from files, or both from the Windows certificate stores by thumbprint. The form
 * is a lazily created singleton, so its boxes and flags last between visits. During updates, the
 * Load handler reads the existing certificates from the database and picks a flow, marking file
 * boxes whose stored copy may be reused. Next runs ValidateAndSaveChoices, which replaces the
 * service's CertificatesToImport list with entries for the chosen flow and only then lets
 * navigation continue.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Certificate.Validation;
using Dratavo.IoT.Common.DtdMigrations;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Properties;
using System.Security.Cryptography.X509Certificates;
using StoreName = System.Security.Cryptography.X509Certificates.StoreName;

namespace Dratavo.IoT.Installer.Screens
{
    public partial class CertificatesFsHttp : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<CertificatesFsHttp>();
        /// <summary>
        /// Single shared form, created on the first Instance access and then reused, so typed
        /// values and reuse flags survive Back and Next.
        /// </summary>
        private static CertificatesFsHttp instance;

        /// <summary>
        /// True while the HTTPS location and password boxes still hold what the update prefill took
        /// from the database. In the both-from-files flow it turns the HTTPS request into
        /// ModernUseExistingDbFile. ResetUseExistingFileSetting clears it, and so does
        /// ValidateAndSaveChoices once either box has been edited.
        /// </summary>
        private bool HttpCertificateUseExistingDbFileForImport;
        /// <summary>
        /// Same rule as the HTTPS flag, but for the custom root location and password boxes.
        /// </summary>
        private bool RootCertificateUseExistingDbFileForImport;

        // The certificate paths written into the location boxes during prefill.
        private string HttpCertificatePrefilledFileName;
        private string RootCertificatePrefilledFileName;

        internal static CertificatesFsHttp Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CertificatesFsHttp();
                }

                // Because we preload inputs at different times depending on whether we use the GUI, or an external script. This is an easy way to ensure prefill happened
                if (InstallerConfigs.SetupMethod == InstallMode.CommandLineBasedUpdate)
                {
                    instance.PrefillFromConfig();
                }
                // Only panel visibility is resynced here, not RbCertificateFlowChanged, so reuse
                // flags set by an earlier database prefill are kept.
                instance.RbCertificateFlowChanged_KeepUseExistingFileSetting();

                return instance;
            }
        }

        private CertificatesFsHttp()
        {
            // Must run first, because every control used below is created here.
            InitializeComponent();

            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            StyleButton(btnBrowseRootBrowse, ButtonTypeEnum.OTHER);

            // overlap the Panels that contain various inputs
            pGenerateFromRoot.Location = pCustomCerts.Location;
            // All three input panels now sit in the same place;
            // RbCertificateFlowChanged_KeepUseExistingFileSetting shows at most one of them at a
            // time.
            pLoadFromStore.Location = pCustomCerts.Location;

            // The database prefill is async, so it runs when the form loads rather than in the
            // constructor.
            Load += PrefillForUpdateAsync;
        }
        /// <summary>
        /// Runs only for update setup methods. Any exception is logged as a warning and the form is
        /// left as it stands. The wait cursor is reset in the finally block on every path,
        /// including the early returns.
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
                // Asks for the certificates already stored for the file-store server component,
                // using the first item returned by the configuration connection lookup.
                var existingServerCertificates = await CertificateHelper.GetConnectCertificatesForComponentAsync(
                    InstallerExtras.GetConnectionStringFromConfig(InstallerConfigs, "DratavoConnectFileStoreService").Item1,
                    ComponentType.DratavoConnectFileStoreServer
                );

                if (existingServerCertificates.Count == 0)
                {
                    Log.Warning("Http Certificates not found in DB. Can't pre-populate the inputs");
                    return;
                }


                // Only HTTPS entries count. The first HttpRoot and the first HttpModern entry are
                // taken, and the modern one may be null.
                var httpsCertificates = existingServerCertificates.Where(x => x.Protocol == Protocol.Https);
                var certHttpRoot = httpsCertificates.FirstOrDefault(x => x.CertificateType == CertificateType.HttpRoot);
                var certHttpModern = httpsCertificates.FirstOrDefault(x => x.CertificateType == CertificateType.HttpModern);

                if (certHttpRoot == null)
                {
                    Log.Warning("Http Root Certificate not found in DB. Can't pre-populate the inputs");
                    return;
                }

                // A file-based root picks the both-from-files flow only if the modern certificate
                // is also file-based; otherwise it picks the generate flow. The custom root boxes
                // are filled in both cases, although only the both-from-files panel shows them.
                if (certHttpRoot.CertificateSource == CertificateSource.File)
                {
                    if (certHttpModern is { CertificateSource: CertificateSource.File })
                    {
                        // The radio is checked before the flag is set, because a CheckedChanged
                        // raised by this assignment runs RbCertificateFlowChanged, which clears
                        // both reuse flags.
                        rbLoadCaAndHttpsFromFile.Checked = true;
                        if (!string.IsNullOrWhiteSpace(certHttpModern.FileName))
                        {
                            txtHttpCertLocation.Text = certHttpModern.FileName;
                            HttpCertificatePrefilledFileName = certHttpModern.FileName;
                            // The password box gets fixed marker text, not a real password.
                            // ValidateAndSaveChoices compares against this exact text to tell
                            // whether the stored file is still wanted.
                            txtHttpCertPassword.Text = "PASSWORD PLACEHOLDER";

                            toolTipPrefilledInputs.SetToolTip(txtHttpCertLocation, Resources.Prefill_Inputs_Explanation);
                            toolTipPrefilledInputs.SetToolTip(txtHttpCertPassword, Resources.Prefill_Inputs_Explanation);
                            HttpCertificateUseExistingDbFileForImport = true;
                        }
                    }
                    else
                    {
                        rbLoadCaFromFileAndGenerate.Checked = true;
                    }


                    if (!string.IsNullOrWhiteSpace(certHttpRoot.FileName))
                    {
                        txtCustomRootLocation.Text = certHttpRoot.FileName;
                        RootCertificatePrefilledFileName = certHttpRoot.FileName;
                        txtCustomRootPassword.Text = "PASSWORD PLACEHOLDER";

                        toolTipPrefilledInputs.SetToolTip(txtCustomRootLocation, Resources.Prefill_Inputs_Explanation);
                        toolTipPrefilledInputs.SetToolTip(txtCustomRootPassword, Resources.Prefill_Inputs_Explanation);
                        RootCertificateUseExistingDbFileForImport = true;
                    }
                }
                else if (certHttpRoot.CertificateSource == CertificateSource.CertStore)
                {
                    // A certificate-store root selects the store flow and copies the thumbprints,
                    // using empty text when one is missing. No reuse flags are set, because the
                    // store flow looks certificates up by thumbprint. Any other source leaves the
                    // flow as it was.
                    rbLoadCaAndHttpsFromStore.Checked = true;
                    txtHttpRootCertThumbprint.Text = certHttpRoot.Thumbprint ?? string.Empty;
                    txtHttpCertThumbprint.Text = certHttpModern?.Thumbprint ?? string.Empty;

                    toolTipPrefilledInputs.SetToolTip(txtHttpRootCertThumbprint, Resources.Prefill_Inputs_Explanation);
                    toolTipPrefilledInputs.SetToolTip(txtHttpCertThumbprint, Resources.Prefill_Inputs_Explanation);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not pre-fill FS certificates form");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The generate flow's root file must carry a private key, so the dialog uses the filter
        /// for password-protected files with a private key.
        /// </summary>
        private void BtnRootBrowse_Click(object sender, EventArgs e)
        {
            AskFileLocationFor(txtRootLocation, true);
        }

        /// <summary>
        /// The custom root needs no private key, which matches MustHavePrivateKey = false in the
        /// both-from-files validation.
        /// </summary>
        private void BtnCustomRootBrowse_Click(object sender, EventArgs e)
        {
            AskFileLocationFor(txtCustomRootLocation, false);
        }

        private void BtnHttpCertBrowse_Click(object sender, EventArgs e)
        {
            AskFileLocationFor(txtHttpCertLocation, true);
        }

        /// <summary>
        /// Cancelling the dialog leaves the text and the flags unchanged. Choosing a file resets
        /// both flags, not only the target's. For example, after a prefill with both flags set,
        /// browsing for a new HTTPS file also empties the prefilled root location and password
        /// boxes.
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
                // Upon changing the file, use of existing DB import settings need to be reset, to prevent using EXISTING setting when user provides new INPUT file.
                ResetUseExistingFileSetting();

                targetControl.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Acts on the first checked radio in the order generate, both from files, store, then the
        /// default. Each branch clears the list before adding, so only the current flow's entries
        /// remain. Each certificate is validated before its entry is added. A failure shows a
        /// message and returns false, and BtnNext_Click then keeps the user on this screen.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            // This shared configuration list is what PrefillFromConfig later reads back to restore
            // the radio and the boxes.
            var rootCerts = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.DratavoConnectFileStoreService].CertificatesToImport;

            // The prefill put a fixed marker in the password box; once the user has typed anything
            // else, or another path, the stored DB file must no longer be reused, so the flag and
            // the explanatory tooltips are dropped before any request is built.
            if (RootCertificateUseExistingDbFileForImport
                && (txtCustomRootPassword.Text != "PASSWORD PLACEHOLDER" || txtCustomRootLocation.Text != RootCertificatePrefilledFileName))
            {
                toolTipPrefilledInputs.SetToolTip(txtCustomRootLocation, null);
                toolTipPrefilledInputs.SetToolTip(txtCustomRootPassword, null);
                RootCertificateUseExistingDbFileForImport = false;
            }
            if (HttpCertificateUseExistingDbFileForImport
                && (txtHttpCertPassword.Text != "PASSWORD PLACEHOLDER" || txtHttpCertLocation.Text != HttpCertificatePrefilledFileName))
            {
                toolTipPrefilledInputs.SetToolTip(txtHttpCertLocation, null);
                toolTipPrefilledInputs.SetToolTip(txtHttpCertPassword, null);
                HttpCertificateUseExistingDbFileForImport = false;
            }

            // The root file is checked for a private key and for a minimum remaining lifetime. The
            // second entry reuses the same path and password with ModernTlsGenerateFiles;
            // PrefillFromConfig recognises this flow by that Mode.
            if (rbLoadCaFromFileAndGenerate.Checked)
            {
                rootCerts.Clear();
                var newRoot = new CertificateValidationRequest
                {
                    Mode = ServerCertificateMode.ModernTlsFileImport,

                    FilePath = txtRootLocation.Text,
                    Password = txtRootPassword.Text,
                    IsCustomRoot = true,
                    SkipBinding = true,
                    MustHavePrivateKey = true,
                    MinAllowedRestOfExpirationTime = CertificatesConstants.RootCertMinAllowedRestOfExpirationTime
                };
                var validationResult = CertificateHelper.ValidateCertificateFile(newRoot);
                if (!validationResult.IsSuccess)
                {
                    DisplayErrorMessage(validationResult.Error, Resources.Fs_certificates_Root);
                    return false;
                }
                rootCerts.Add(newRoot);

                // This entry is added without any validation call.
                var newHttp = new CertificateImportAndBindInfo
                {
                    Mode = ServerCertificateMode.ModernTlsGenerateFiles,

                    FilePath = txtRootLocation.Text,
                    Password = txtRootPassword.Text,
                    IsCustomRoot = false,
                    SkipBinding = true,
                };
                rootCerts.Add(newHttp);
            }
            else if (rbLoadCaAndHttpsFromFile.Checked)
            {
                rootCerts.Clear();
                // With the reuse flag set, the request still carries the prefilled path and the
                // marker password, but its Mode asks for the stored database copy.
                var newRoot = new CertificateValidationRequest
                {
                    Mode = RootCertificateUseExistingDbFileForImport ? ServerCertificateMode.ModernUseExistingDbFile : ServerCertificateMode.ModernTlsFileImport,
                    FilePath = txtCustomRootLocation.Text,
                    Password = txtCustomRootPassword.Text,
                    IsCustomRoot = true,
                    SkipBinding = true,
                    MustHavePrivateKey = false // root cert does not need private key since it will only be used to verify the validity of the https cert
                };
                // The root is validated first because its resulting certificate becomes
                // RootToValidateAgainst for the HTTPS check.
                var rootValidationResult = CertificateHelper.ValidateCertificateFile(newRoot);
                if (!rootValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(rootValidationResult.Error, Resources.Fs_certificates_Root);
                    return false;
                }
                rootCerts.Add(newRoot);

                var newHttps = new CertificateValidationRequest
                {
                    // If prefilled and password is still the placeholder - use the Existing certificate from DB
                    Mode = HttpCertificateUseExistingDbFileForImport ? ServerCertificateMode.ModernUseExistingDbFile : ServerCertificateMode.ModernTlsFileImport,
                    FilePath = txtHttpCertLocation.Text,
                    Password = txtHttpCertPassword.Text,
                    IsCustomRoot = false,
                    SkipBinding = true,
                    MustHavePrivateKey = true,
                    RootToValidateAgainst = rootValidationResult.X509Certificate2
                };
                var httpsValidationResult = CertificateHelper.ValidateCertificateFile(newHttps);
                if (!httpsValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(httpsValidationResult.Error, Resources.Fs_certificates_CustomHttps);
                    return false;
                }
                rootCerts.Add(newHttps);
            }
            else if (rbLoadCaAndHttpsFromStore.Checked)
            {
                rootCerts.Clear();
                // Only the HTTPS thumbprint is checked for blank text here. A blank root
                // thumbprint is handled by ValidateCertificateFromStore.
                if (string.IsNullOrWhiteSpace(txtHttpCertThumbprint.Text))
                {
                    MessageBox.Show(Resources.Certificate2_EmptyThumbprint_Error, Resources.Certificate2_EmptyThumbprint_Title);
                    return false;
                }

                var newRoot = new CertificateValidationRequest
                {
                    Mode = ServerCertificateMode.ModernUseCertFromCertStore,
                    CertHash = txtHttpRootCertThumbprint.Text,
                    IsCustomRoot = true,
                    SkipBinding = true,
                    MustHavePrivateKey = false,
                    SkipPasswordValidation = true
                };
                // The root is looked up in the Root store and the HTTPS certificate in the My
                // store. Password validation is skipped because no file password is involved.
                var rootValidationResult = CertificateHelper.ValidateCertificateFromStore(newRoot, StoreName.Root);
                if (!rootValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(rootValidationResult.Error, Resources.Fs_certificates_Root);
                    return false;
                }
                rootCerts.Add(newRoot);

                var newHttps = new CertificateValidationRequest
                {
                    Mode = ServerCertificateMode.ModernUseCertFromCertStore,
                    CertHash = txtHttpCertThumbprint.Text,
                    IsCustomRoot = false,
                    SkipBinding = true,
                    MustHavePrivateKey = true,
                    SkipPasswordValidation = true,
                    RootToValidateAgainst = rootValidationResult.X509Certificate2
                };
                var httpsValidationResult = CertificateHelper.ValidateCertificateFromStore(newHttps, StoreName.My);
                if (!httpsValidationResult.IsSuccess)
                {
                    DisplayErrorMessage(httpsValidationResult.Error, Resources.Fs_certificates_CustomHttps);
                    return false;
                }
                rootCerts.Add(newHttps);
            }
            else
            {
                // Reached when rbCaFromMs is checked or no radio is checked: two database-loading
                // entries with no path, password or validation.
                rootCerts.Clear();
                var newRoot = new CertificateImportAndBindInfo
                {
                    Mode = ServerCertificateMode.ModernTlsLoadRootCertificateFromDb,
                    IsCustomRoot = true
                };
                rootCerts.Add(newRoot);

                var newHttps = new CertificateImportAndBindInfo
                {
                    Mode = ServerCertificateMode.ModernTlsLoadCertificateFromDb
                };
                rootCerts.Add(newHttps);
            }

            return true;
        }

        /// <summary>
        /// Looks up a per-error format string and puts the certificate name in as argument 0.
        /// Errors missing from the map fall back to a generic invalid-certificate message. Either
        /// way the text is logged and shown through MessageBoxShow.
        /// </summary>
        private void DisplayErrorMessage(CertificateValidationError error, string certificateName)
        {
            string message;
            if (InstallerUiConstants.FsCertValidationErrorMap.TryGetValue(error, out var errorFormatString))
            {
                message = string.Format(errorFormatString, certificateName);
            }
            else
            {
                message = Resources.Certificate_InvalidCertificate;
            }

            MessageBoxShow(message);
        }

        /// <summary>
        /// A flow change through a radio button both switches the panel and drops any reuse of
        /// stored database files.
        /// </summary>
        private void RbCertificateFlowChanged(object sender, EventArgs e)
        {
            RbCertificateFlowChanged_KeepUseExistingFileSetting();
            ResetUseExistingFileSetting();
        }

        private void RbCertificateFlowChanged_KeepUseExistingFileSetting()
        {
            // When rbCaFromMs is checked, all three panels are hidden, because that flow has no
            // inputs.
            pCustomCerts.Visible = rbLoadCaAndHttpsFromFile.Checked;
            pGenerateFromRoot.Visible = rbLoadCaFromFileAndGenerate.Checked;
            pLoadFromStore.Visible = rbLoadCaAndHttpsFromStore.Checked;
        }

        /// <summary>
        /// Empties the boxes and tooltips only for pairs whose flag is set, so values the user
        /// typed are kept. Both flags then end false either way. The generate panel's boxes are
        /// never touched.
        /// </summary>
        private void ResetUseExistingFileSetting()
        {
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
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Exits the application only when MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The form has no border, so these three mouse handlers pass the events to the base drag
        /// helpers that move the window.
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
        /// Ensure the logs capture the messages we display in the UI
        /// </summary>
        private void MessageBoxShow(string message)
        {
            Log.Information("message box: {Message}", message);
            MessageBox.Show(message);
        }

        /// <summary>
        /// A stored HTTPS thumbprint means the store flow; the HTTPS entry's Mode marks the generate
        /// and default flows; otherwise both certificates are taken as files. Nothing is prefilled
        /// unless both a root and a non-root entry exist.
        /// </summary>
        private void PrefillFromConfig()
        {
            // For example, a list saved by the generate branch of ValidateAndSaveChoices holds a
            // ModernTlsFileImport root and a ModernTlsGenerateFiles non-root entry with no
            // CertHash. The first two checks below fail and the third matches, so the generate
            // radio is checked and its boxes are filled from the root entry.
            var rootConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.DratavoConnectFileStoreService].CertificatesToImport.FirstOrDefault(x => x.IsCustomRoot);
            var httpConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.DratavoConnectFileStoreService].CertificatesToImport.FirstOrDefault(x => !x.IsCustomRoot);
            if (rootConfig == null || httpConfig == null)
            {
                return;
            }

            // Any non-null hash, even empty text, selects the store flow.
            if (httpConfig.CertHash != null)
            {
                rbLoadCaAndHttpsFromStore.Checked = true;
                txtHttpRootCertThumbprint.Text = rootConfig.CertHash;
                txtHttpCertThumbprint.Text = httpConfig.CertHash;
            }
            else if (httpConfig.Mode == ServerCertificateMode.ModernTlsGenerateFiles)
            {
                rbLoadCaFromFileAndGenerate.Checked = true;
                txtRootLocation.Text = rootConfig.FilePath;
                txtRootPassword.Text = rootConfig.Password;
            }
            else if (httpConfig.Mode == ServerCertificateMode.ModernTlsLoadCertificateFromDb)
            {
                rbCaFromMs.Checked = true;
            }
            else
            {
                // Paths and passwords are copied exactly as stored. The reuse flags are not set
                // here, so these files are imported again rather than taken from the database.
                rbLoadCaAndHttpsFromFile.Checked = true;
                txtHttpCertLocation.Text = httpConfig.FilePath;
                txtHttpCertPassword.Text = httpConfig.Password;
                txtCustomRootLocation.Text = rootConfig.FilePath;
                txtCustomRootPassword.Text = rootConfig.Password;
            }
        }
    }
}
