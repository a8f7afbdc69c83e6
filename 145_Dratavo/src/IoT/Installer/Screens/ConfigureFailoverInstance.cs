/*
 * A wizard screen takes a management server host name and credentials, fetches that server's
 * failover configuration over HTTPS, and checks the reported version against the installer's own.
 * Test and Next start the same background request through BeginRequestFailoverConfig and differ
 * only in the handler that gets the result on the UI thread. UpdateUIAfterRequest only shows the
 * outcome, while AcceptFailoverConfigAndGoNext also copies credentials, cluster host, certificates
 * and file-store settings into the shared InstallerConfigs and then advances. The per-request
 * state is failoverConfigRequestBreaker: BeginRequestFailoverConfig creates it, Back or Cancel
 * cancel it, and ResetUIAfterRequest disposes and clears it.
 */
using Serilog;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.Installer.Common.Services.Failover;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.Installer.Common.Services.Installer;
using Dratavo.IoT.Common.SystemConfiguration;

namespace Dratavo.IoT.Installer.Screens
{
    public class ConfigureFailoverInstance : BaseInstallForm
    {
        /// <summary>
        /// Serilog logger tagged with this class as its source context, used for the certificate
        /// error and warning written in AcceptFailoverConfigAndGoNext.
        /// </summary>
        private static ILogger Log { get; } = Serilog.Log.ForContext<ConfigureFailoverInstance>();

        /// <summary>
        /// One form object is reused across wizard navigation, so typed values are still there
        /// after going Back and returning; Instance creates it lazily.
        /// </summary>
        private static ConfigureFailoverInstance instance;

        /// <summary>
        /// Cancellation source for the request in flight, or null when none is pending; each
        /// BeginRequestFailoverConfig call assigns a new one.
        /// </summary>
        private CancellationTokenSource failoverConfigRequestBreaker;

        private IContainer components;
        private Button btnNext;
        private Button btnCancel;
        private Label label1;
        private Button btnViewLog;
        private Label label2;
        private TextBox txtUserPassword;
        private Label label3;
        private TextBox txtClientId;
        private Label label4;
        private Label label5;
        private TextBox txtUserName;
        private Button btnTest;
        private Label lblTestResult;
        private Label label6;
        private Label label7;
        private TextBox txtHostName;
        private Label label8;
        private TextBox txtClientSecret;
        private Panel panelFailoverConfig;
        private Button btnBack;
        private Label lblInfo;

        /// <summary>
        /// Snapshot of the form inputs plus the token, handed to the background task so the worker
        /// never reads controls off the UI thread; RequestFailoverConfigAndValidateAsync fills
        /// ValidationResult and returns the same object to the handler.
        /// </summary>
        private class ValidationInfoContainer
        {
            public string ExpectedVersion {  get; set; }
            public string HostName { get; set; }
            public string BaseUrl { get; set; }
            public string ClientId { get; set; }
            public string ClientSecret { get; set; }
            public string UserName { get; set; }
            public string UserPassword { get; set; }
            public CancellationToken CancellationToken { get; set; }
            public FailoverConfigValidationResult ValidationResult { get; set; }
        }

        /// <summary>
        /// Private so that only Instance creates the form; the Load hook prefills the host name for
        /// update setups.
        /// </summary>
        private ConfigureFailoverInstance()
        {
            InitializeComponent();

            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);

            ActiveControl = txtHostName;
            Load += PrefillForUpdate;
        }

        /// <summary>
        /// Clears the previous test message each time the screen is fetched, so a stale result is
        /// not shown after navigating back to it.
        /// </summary>
        internal static ConfigureFailoverInstance Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigureFailoverInstance();
                }

                instance.lblTestResult.Text = "";
                return instance;
            }
        }

        /// <summary>
        /// Only for update setups, and only when the host box is still empty and the stored config
        /// has a cluster host, so text the user typed is never overwritten.
        /// </summary>
        private void PrefillForUpdate(object source, EventArgs eventArgs)
        {
            var cfg = InstallerConfigs;
            if (!cfg.SetupMethod.IsUpdate())
            {
                return;
            }

            if (String.IsNullOrEmpty(txtHostName.Text) && !String.IsNullOrEmpty(cfg.ClusterHostName))
            {
                txtHostName.Text = cfg.ClusterHostName;
            }
        }

        /// <summary>
        /// Disables Next and the input panel, which also holds the Test button, so a second request
        /// cannot be started from the screen; ResetUIAfterRequest re-enables them, reached through
        /// the result handler or through CancelFailoverConfigRequest.
        /// </summary>
        private void BeginRequestFailoverConfig(Action<ValidationInfoContainer> resultHandler)
        {
            instance.lblTestResult.Text = "";

            btnNext.Enabled = false;
            panelFailoverConfig.Enabled = false;

            failoverConfigRequestBreaker = new CancellationTokenSource();

            var expectedVersion = InstallerVersion;
            var mshost = txtHostName.Text;
            var validationInfo = new ValidationInfoContainer
            {
                ExpectedVersion = expectedVersion,
                BaseUrl = $"https://{mshost}/Connect/",
                HostName = mshost,
                ClientId = txtClientId.Text,
                ClientSecret = txtClientSecret.Text,
                UserName = txtUserName.Text,
                UserPassword = txtUserPassword.Text,
                CancellationToken = failoverConfigRequestBreaker.Token
            };

            // The request runs on the thread pool and ConfigureAwait(false) keeps the continuation
            // off the UI thread, which is why the handler call below checks InvokeRequired.
            _ = Task.Run(async () => {
                var o = await RequestFailoverConfigAndValidateAsync(validationInfo)
                .ConfigureAwait(false);

                // A request cancelled by Back or Cancel drops its result, so the handler never
                // updates or navigates from a screen the user already left.
                if (validationInfo.CancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Invoke runs the handler synchronously on the UI thread, where it may touch
                // controls and call Navigation.
                if (InvokeRequired)
                {
                    Invoke(resultHandler, o);
                }
                else
                {
                    resultHandler(o);
                }
            });
        }

        /// <summary>
        /// The null-conditional covers the case where no request is pending; controls are
        /// re-enabled either way.
        /// </summary>
        private void CancelFailoverConfigRequest()
        {
            failoverConfigRequestBreaker?.Cancel();
            ResetUIAfterRequest();
        }

        /// <summary>
        /// Builds the loader from the URL and the four credentials and passes only the expected
        /// version as a check, then stores the result on the same container so the handler sees
        /// both inputs and outcome.
        /// </summary>
        private async Task<ValidationInfoContainer> RequestFailoverConfigAndValidateAsync(ValidationInfoContainer validationInfo)
        {
            var cfgLoaderSvc = new FailoverConfigLoaderService(
                validationInfo.BaseUrl,
                validationInfo.UserName,
                validationInfo.UserPassword,
                validationInfo.ClientId,
                validationInfo.ClientSecret);
            var expectationParams = new FailoverConfigValidationParams
            {
                ExpectedVersion = validationInfo.ExpectedVersion
            };
            var resultInfo = await cfgLoaderSvc.GetConfigAndValidateAsync(expectationParams, validationInfo.CancellationToken)
                .ConfigureAwait(false);
            validationInfo.ValidationResult = resultInfo;
            return validationInfo;
        }

        /// <summary>
        /// Disposing and nulling the source makes a later Cancel with nothing pending do nothing.
        /// </summary>
        private void ResetUIAfterRequest()
        {
            failoverConfigRequestBreaker?.Dispose();
            failoverConfigRequestBreaker = null;

            btnNext.Enabled = true;
            panelFailoverConfig.Enabled = true;
        }

        /// <summary>
        /// Maps the validation status to a message and colour; a status other than the three listed
        /// leaves the label empty in black.
        /// </summary>
        private void UpdateUIAfterRequest(ValidationInfoContainer configValidationResult)
        {
            ResetUIAfterRequest();
            var msg = "";
            var clr = Color.Black;

            switch (configValidationResult.ValidationResult.ResutStatus)
            {
                case ConfigValidationStatuses.Succeeded:
                    {
                        msg = Resources.Failover_ConnectSuccess;
                        clr = Color.Black;
                        break;
                    }

                case ConfigValidationStatuses.Failed:
                    {
                        msg = Resources.Failover_ConnectFailed;
                        clr = ColorError;
                        break;
                    }

                case ConfigValidationStatuses.VersionMismatch:
                    {
                        // For example, expected "5.2" with no version in the response shows the
                        // mismatch text filled with "5.2" and "-".
                        var actualVersion = configValidationResult?.ValidationResult?.ConfigInformation?.ProductInformation?.ProductVersion;
                        msg = string.Format(Resources.Failover_VersionMismatch, configValidationResult?.ExpectedVersion ?? "-",
                            actualVersion ?? "-");
                        clr = ColorError;
                        break;
                    }
            }

            lblTestResult.Text = msg;
            lblTestResult.ForeColor = clr;
        }

        /// <summary>
        /// Always shows the outcome first; only a successful result writes configuration and
        /// navigates, otherwise the user stays here with the message.
        /// </summary>
        private void AcceptFailoverConfigAndGoNext(ValidationInfoContainer configValidationResult)
        {
            UpdateUIAfterRequest(configValidationResult);

            if (configValidationResult.ValidationResult.ResutStatus == ConfigValidationStatuses.Succeeded)
            {
                // Null if any link in the received config chain is missing, which then clears
                // ClusterHostName.
                var clusterCfg = configValidationResult?.ValidationResult?.ConfigInformation?.SystemConfiguration?.MsClusterInfo;
                InstallerConfigs.ClusterHostName = clusterCfg?.ClusterHostname;
                
                // The same user credentials are stored under three groups below: initial user,
                // failover config source and cluster config API.
                InstallerConfigs.InitialUserUsername = configValidationResult.UserName;
                InstallerConfigs.InitialUserPassword = configValidationResult.UserPassword;
                InstallerConfigs.InitialClientId = configValidationResult.ClientId;

                InstallerConfigs.FailoverConfigSourceBaseUrl = configValidationResult.BaseUrl;
                InstallerConfigs.FailoverConfigSourceUserName = configValidationResult.UserName;
                InstallerConfigs.FailoverConfigSourceUserPassword = configValidationResult.UserPassword;
                InstallerConfigs.FailoverConfigSourceClientId = configValidationResult.ClientId;
                InstallerConfigs.FailoverConfigSourceClientSecret = configValidationResult.ClientSecret;

                // Keeps the host as typed by the user, not the cluster hostname from the received
                // config.
                BossMsHostName = configValidationResult.HostName;

                InstallerConfigs.ClusterConfigMsApiClientId = configValidationResult.ClientId;
                InstallerConfigs.ClusterConfigMsApiClientSecret = configValidationResult.ClientSecret;
                InstallerConfigs.ClusterConfigMsApiUserName = configValidationResult.UserName;
                InstallerConfigs.ClusterConfigMsApiUserPassword = configValidationResult.UserPassword;

                var sysCfg = configValidationResult?.ValidationResult?.ConfigInformation?.SystemConfiguration;
                // A root certificate validation failure is logged and swallowed, so navigation
                // still goes ahead and ImportedRootCertificatePfx keeps its earlier value.
                try
                {
                    if (sysCfg != null)
                    {
                        var (cert, _) = InstallerHelper.ValidateAndGetCert(sysCfg, ConfigCertificatePurposes.RootCertificate, null);
                        InstallerConfigs.ImportedRootCertificatePfx = cert;
                    }
                } 
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to validate root certificate received from Active Management Service");
                }

                // Requires a Mobile API service entry with at least one certificate entry; the
                // first one is set to come from the package.
                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.MobileApiService].CertificatesToImport[0].Mode = ServerCertificateMode.FromPackage;

                // FailoverHttpCertIsNotProvided ends true when there is no HttpSsl entry, or when
                // the entry is marked as store-loaded and its thumbprint is not found in the local
                // My store.
                var certCfg = sysCfg?.Certificates?.FirstOrDefault(x => x.Purpose == ConfigCertificatePurposes.HttpSsl);
                if (certCfg != null)
                {
                    FailoverHttpCertIsNotProvided = false;
                    // An empty result from the store check means no valid certificate with that
                    // thumbprint exists on this machine, so the user is told before continuing.
                    if (certCfg.LoadedFromStore && string.IsNullOrEmpty(CertificateHelper.CheckStoreForValidCertByHash(certCfg.Thumbprint, StoreName.My, out _)))
                    {
                        var dlgMessage = string.Format(Resources.Certificate_FailedToFindHttpCertByHash, certCfg.Thumbprint ?? "?");
                        Log.Warning("{CertificateInformation}", dlgMessage);
                        MessageBox.Show(dlgMessage, Resources.Certificate2_NotFoundThumbprint_Title);
                        FailoverHttpCertIsNotProvided = true;
                    }
                }
                else
                {
                    FailoverHttpCertIsNotProvided = true;
                }

                var activeDbCfg = sysCfg?.Databases?.FirstOrDefault(x => x.Purpose == ConfigDatabasePurposes.ManagementServerActiveDb);
                if (activeDbCfg != null)
                {
                    // Item1 of the returned tuple is the connection string to the active
                    // management database server, built from the received credentials.
                    var connStr = SQLHelper.BuildSQLConnectionStringLegacy(activeDbCfg.UseWindowsIntegratedSecurity, activeDbCfg.ServerHost,
                        "DratavoConnectFileStoreService", activeDbCfg.UserId, activeDbCfg.UserPassword, null).Item1;
                    FetchAndApplyFileStoreSettingsFromDbIfRequired(connStr);
                }
                
                // Navigation comes after all writes, so the next screen reads the updated
                // InstallerConfigs.
                Navigation.Next(this);
            }
        }

        private void BtnTest_Click(object sender, EventArgs e)
        {
            BeginRequestFailoverConfig(UpdateUIAfterRequest);
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            // Cancelling first stops a late result from being applied after the screen is left.
            CancelFailoverConfigRequest();
            Navigation.Back(this);
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            BeginRequestFailoverConfig(AcceptFailoverConfigAndGoNext);
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The pending request is cancelled and the application exits only when the user
            // confirms.
            if (MaybeExit(this))
            {
                CancelFailoverConfigRequest();
                Application.Exit();
            }
        }

        /// <summary>
        /// These three handlers forward to the base drag helpers so the borderless form can be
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
        /// Releases the designer component container before the base form disposes its controls.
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
        /// Designer-style setup: texts and positions come from the resource file through
        /// ApplyResources, the password and secret boxes mask input, and all click and drag
        /// handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ConfigureFailoverInstance));
            btnNext = new Button();
            btnCancel = new Button();
            label1 = new Label();
            btnViewLog = new Button();
            label2 = new Label();
            txtUserPassword = new TextBox();
            label3 = new Label();
            txtClientId = new TextBox();
            label4 = new Label();
            label5 = new Label();
            txtUserName = new TextBox();
            btnTest = new Button();
            lblTestResult = new Label();
            label6 = new Label();
            label7 = new Label();
            txtHostName = new TextBox();
            label8 = new Label();
            txtClientSecret = new TextBox();
            panelFailoverConfig = new Panel();
            btnBack = new Button();
            lblInfo = new Label();
            panelFailoverConfig.SuspendLayout();
            SuspendLayout();

            btnNext.BackColor = Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = false;
            btnNext.Click += BtnNext_Click;

            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += BtnCancel_Click;

            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";

            btnViewLog.BackColor = Color.White;
            btnViewLog.Cursor = Cursors.Default;
            btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnViewLog, "btnViewLog");
            btnViewLog.ForeColor = Color.SteelBlue;
            btnViewLog.Name = "btnViewLog";
            btnViewLog.UseVisualStyleBackColor = true;
            btnViewLog.Click += BtnViewLog_Click;

            resources.ApplyResources(label2, "label2");
            label2.BackColor = Color.White;
            label2.Name = "label2";

            resources.ApplyResources(txtUserPassword, "txtUserPassword");
            txtUserPassword.Name = "txtUserPassword";
            txtUserPassword.UseSystemPasswordChar = true;

            resources.ApplyResources(label3, "label3");
            label3.BackColor = Color.White;
            label3.Name = "label3";

            resources.ApplyResources(txtClientId, "txtClientId");
            txtClientId.Name = "txtClientId";

            resources.ApplyResources(label4, "label4");
            label4.BackColor = Color.White;
            label4.Name = "label4";

            resources.ApplyResources(label5, "label5");
            label5.BackColor = Color.White;
            label5.Name = "label5";

            resources.ApplyResources(txtUserName, "txtUserName");
            txtUserName.Name = "txtUserName";

            btnTest.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(btnTest, "btnTest");
            btnTest.FlatAppearance.BorderSize = 0;
            btnTest.ForeColor = Color.White;
            btnTest.Name = "btnTest";
            btnTest.UseVisualStyleBackColor = false;
            btnTest.Click += BtnTest_Click;

            resources.ApplyResources(lblTestResult, "lblTestResult");
            lblTestResult.Name = "lblTestResult";

            resources.ApplyResources(label6, "label6");
            label6.BackColor = Color.White;
            label6.Name = "label6";

            resources.ApplyResources(label7, "label7");
            label7.BackColor = Color.White;
            label7.Name = "label7";

            resources.ApplyResources(txtHostName, "txtHostName");
            txtHostName.Name = "txtHostName";

            resources.ApplyResources(label8, "label8");
            label8.BackColor = Color.White;
            label8.Name = "label8";

            resources.ApplyResources(txtClientSecret, "txtClientSecret");
            txtClientSecret.Name = "txtClientSecret";
            txtClientSecret.UseSystemPasswordChar = true;

            panelFailoverConfig.Controls.Add(label4);
            panelFailoverConfig.Controls.Add(label8);
            panelFailoverConfig.Controls.Add(txtClientId);
            panelFailoverConfig.Controls.Add(txtClientSecret);
            panelFailoverConfig.Controls.Add(label3);
            panelFailoverConfig.Controls.Add(label6);
            panelFailoverConfig.Controls.Add(txtUserPassword);
            panelFailoverConfig.Controls.Add(label7);
            panelFailoverConfig.Controls.Add(label2);
            panelFailoverConfig.Controls.Add(txtHostName);
            panelFailoverConfig.Controls.Add(txtUserName);
            panelFailoverConfig.Controls.Add(label5);
            panelFailoverConfig.Controls.Add(btnTest);
            resources.ApplyResources(panelFailoverConfig, "panelFailoverConfig");
            panelFailoverConfig.Name = "panelFailoverConfig";

            btnBack.BackColor = Color.White;
            btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.ForeColor = SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += BtnBack_Click;

            resources.ApplyResources(lblInfo, "lblInfo");
            lblInfo.BackColor = SystemColors.HighlightText;
            lblInfo.Name = "lblInfo";

            AutoScaleMode = AutoScaleMode.None;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = Resources.installer_background;
            resources.ApplyResources(this, "$this");
            Controls.Add(lblInfo);
            Controls.Add(btnBack);
            Controls.Add(panelFailoverConfig);
            Controls.Add(lblTestResult);
            Controls.Add(btnViewLog);
            Controls.Add(label1);
            Controls.Add(btnCancel);
            Controls.Add(btnNext);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ConfigureFailoverInstance";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            panelFailoverConfig.ResumeLayout(false);
            panelFailoverConfig.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
