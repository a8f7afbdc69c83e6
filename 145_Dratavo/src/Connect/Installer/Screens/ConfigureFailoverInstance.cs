/*
 * Collects a host name and API credentials for an already running Management Service, fetches that
 * instance's failover configuration on a background task, and then either shows the validation
 * outcome (Test) or copies the received settings into the shared installer configuration and moves
 * on (Next). Test and Next both go through BeginRequestFailoverConfig. It locks the inputs, copies
 * the text boxes into a ValidationInfoContainer and hands the finished container to a handler on
 * the UI thread. The failoverConfigRequestBreaker field ties a running request to Back and Cancel,
 * which cancel it so that its handler is skipped. The form is a lazily created singleton, so typed
 * values are kept when the user navigates away and back.
 */
using Serilog;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Failover;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Properties;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Dratavo.Connect.Installer.Screens
{
    public class ConfigureFailoverInstance : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<ConfigureFailoverInstance>();

        /// <summary>
        /// Carries one request's inputs, read from the controls on the UI thread, into the
        /// background task, and carries the outcome back to the handler. ValidationResult stays
        /// null until RequestFailoverConfigAndValidateAsync fills it.
        /// </summary>
        private class ValidationInfoContainer
        {
            public string ExpectedVersion { get; set; }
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
        /// Shared screen instance. Within this class it is assigned only on the first access of
        /// Instance.
        /// </summary>
        private static ConfigureFailoverInstance instance;
        /// <summary>
        /// Set only while a request is running. BeginRequestFailoverConfig creates it, and
        /// ResetUIAfterRequest disposes and clears it. Its token is copied into the container so
        /// the background task can check for cancellation.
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

        private ConfigureFailoverInstance()
        {
            InitializeComponent();

            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);

            ActiveControl = txtHostName;

            // Prefill is done on Load, so it reads the installer configuration as it is when the
            // form loads rather than when the singleton is constructed.
            this.Load += PrefillForUpdate;
        }

        internal static ConfigureFailoverInstance Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigureFailoverInstance();
                }
                // Every access clears the previous test message, so an old result is not shown
                // when the screen is revisited.
                instance.lblTestResult.Text = "";
                return instance;
            }
        }

        /// <summary>
        /// On updates only, proposes the cluster host name already stored in the configuration. It
        /// does not overwrite a host name the user has already typed.
        /// </summary>
        private void PrefillForUpdate(object source, EventArgs eventArgs)
        {
            var c = InstallerConfigs;
            if (!c.SetupMethod.IsUpdate())
            {
                return;
            }

            if (string.IsNullOrEmpty(txtHostName.Text))
            {
                if (!string.IsNullOrEmpty(c.ClusterHostName))
                {
                    txtHostName.Text = c.ClusterHostName;
                }
            }
        }

        /// <summary>Start the process to obtain the failover configuration from the AMS of the redundant environment.</summary>
        /// <param name="resultHandler">
        /// The handler that receives the request and its validation result on the UI thread.<br />
        /// It is not triggered if the request was cancelled.
        /// </param>
        private void BeginRequestFailoverConfig(Action<ValidationInfoContainer> resultHandler)
        {
            instance.lblTestResult.Text = "";
            // Next and the whole input panel, including Test, are disabled so a second request
            // cannot start while this one runs. ResetUIAfterRequest enables them again.
            btnNext.Enabled = false;
            panelFailoverConfig.Enabled = false;
            // A fresh source per request, so cancelling it affects only this request's token.
            failoverConfigRequestBreaker = new CancellationTokenSource();

            var version = InstallerVersion;
            var hostName = txtHostName.Text;
            // Values are read here on the UI thread because the background task must not touch
            // controls. The typed host name becomes an HTTPS base URL ending in /Connect/.
            var validationInfo = new ValidationInfoContainer
            {
                ExpectedVersion = version,
                BaseUrl = $"https://{hostName}/Connect/",
                HostName = hostName,
                ClientId = txtClientId.Text,
                ClientSecret = txtClientSecret.Text,
                UserName = txtUserName.Text,
                UserPassword = txtUserPassword.Text,
                CancellationToken = failoverConfigRequestBreaker.Token
            };

            Task.Run(async () =>
            {
                var r = await RequestFailoverConfigAndValidateAsync(validationInfo).ConfigureAwait(false);
                // A request cancelled by Back or Cancel stops here without calling the handler, so
                // it cannot change the configuration or navigate after the user has left.
                if (validationInfo.CancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // The lambda runs on a thread pool thread, so Invoke normally runs the handler on
                // the UI thread and blocks this task until the handler returns.
                if (InvokeRequired)
                {
                    Invoke(resultHandler, new object[] { r });
                }
                else
                {
                    resultHandler(r);
                }
            });
        }

        /// <summary>
        /// Signals the running request, if any, then restores the controls and disposes the token
        /// source. The background task still finishes, but it then skips its handler.
        /// </summary>
        private void CancelFailoverConfigRequest()
        {
            if (failoverConfigRequestBreaker != null)
            {
                failoverConfigRequestBreaker.Cancel();
            }
            ResetUIAfterRequest();
        }

        /// <summary>
        /// Builds the connection from the container plus a root certificate, then leaves fetching
        /// and validation to FailoverConfigLoaderService. The result is stored in the same
        /// container that is returned.
        /// </summary>
        private async Task<ValidationInfoContainer> RequestFailoverConfigAndValidateAsync(ValidationInfoContainer validationInfo)
        {
            var c = InstallerConfigs;
            var connectRoot = c.ImportedRootCertificatePfx;
            // When no root certificate was imported, one is read from the existing installation.
            // This happens only if the component named SOTICONNECTMS was installed before and a
            // SQL Server host is configured; otherwise RootCertificate stays null.
            if (connectRoot == null && PreviouslyInstalledComponents.Contains("SOTICONNECTMS") && !string.IsNullOrEmpty(c.SQLServerHost))
            {
                connectRoot = InstallerExtras.GetConnectRootFromInstalledMsAndDb(c, InstallerEncryptor).Item1;
            }

            var credentialsConnection = new ActiveInstanceCredentialsDto()
            {
                BaseUrl = validationInfo.BaseUrl,
                UserName = validationInfo.UserName,
                UserPassword = validationInfo.UserPassword,
                ClientId = validationInfo.ClientId,
                ClientSecret = validationInfo.ClientSecret,
                RootCertificate = connectRoot,
            };
            var failoverConfigSrv = new FailoverConfigLoaderService(credentialsConnection);
            var validationParams = new FailoverConfigValidationParams { ExpectedVersion = validationInfo.ExpectedVersion };
            var validationResult = await failoverConfigSrv.GetConfigAndValidateAsync(validationParams, validationInfo.CancellationToken).ConfigureAwait(false);
            
            validationInfo.ValidationResult = validationResult;
            return validationInfo;
        }

        /// <summary>
        /// Ends a request for cancellation and for both result handlers: it releases the token
        /// source and enables the inputs again.
        /// </summary>
        private void ResetUIAfterRequest()
        {
            if (failoverConfigRequestBreaker != null)
            {
                failoverConfigRequestBreaker.Dispose();
                failoverConfigRequestBreaker = null;
            }
            btnNext.Enabled = true;
            panelFailoverConfig.Enabled = true;
        }

        /// <summary>
        /// Shows a request's outcome in lblTestResult. Test uses it directly, and Next calls it as
        /// its first step. A status not listed in the switch leaves the label empty and black.
        /// </summary>
        private void UpdateUIAfterRequest(ValidationInfoContainer configValidationResult)
        {
            ResetUIAfterRequest();
            string text = "";
            var textColor = Color.Black;
            switch (configValidationResult.ValidationResult.ResultStatus)
            {
                case ConfigValidationStatuses.Valid:
                    text = Resources.Failover_ConnectSuccess;
                    textColor = Color.Black;
                    break;
                case ConfigValidationStatuses.FailedToRequestConfig:
                    text = Resources.Failover_ConnectFailed;
                    textColor = ColorError;
                    break;
                case ConfigValidationStatuses.VersionMismatch:
                    var version = configValidationResult?.ValidationResult?.ConfigInformation?.ProductInformation?.ProductVersion;
                    // Either version is shown as - when it is unknown.
                    text = string.Format(Resources.Failover_VersionMismatch, configValidationResult?.ExpectedVersion ?? "-", version ?? "-");
                    textColor = ColorError;
                    break;
                case ConfigValidationStatuses.DbConnectionFailed:
                    text = Resources.Failover_InstanceConnectionSuccess_DbConnectionFailed;
                    textColor = ColorError;
                    break;
            }
            lblTestResult.Text = text;
            lblTestResult.ForeColor = textColor;
        }

        /// <summary>
        /// Handler for Next. On any status other than Valid it only shows the message and stays on
        /// this screen. On Valid it stores credentials, host names, certificate choices and file
        /// store settings in the installer configuration, then navigates forward.
        /// </summary>
        private void AcceptFailoverConfigAndGoNext(ValidationInfoContainer configValidationResult)
        {
            UpdateUIAfterRequest(configValidationResult);

            if (configValidationResult.ValidationResult.ResultStatus == ConfigValidationStatuses.Valid)
            {
                // The cluster host name comes from the received configuration, not from the typed
                // host name, and is null if any link in that chain is missing. The typed name goes
                // to BossMsHostName instead.
                var hostName = configValidationResult?.ValidationResult?.ConfigInformation?.SystemConfiguration?.MsClusterInfo?.ClusterHostname;
                InstallerConfigs.ClusterHostName = hostName;
                InstallerConfigs.InitialUserUsername = configValidationResult.UserName;
                InstallerConfigs.InitialUserPassword = configValidationResult.UserPassword;
                InstallerConfigs.InitialClientId = configValidationResult.ClientId;
                InstallerConfigs.FailoverConfigSourceBaseUrl = configValidationResult.BaseUrl;
                InstallerConfigs.FailoverConfigSourceUserName = configValidationResult.UserName;
                InstallerConfigs.FailoverConfigSourceUserPassword = configValidationResult.UserPassword;
                InstallerConfigs.FailoverConfigSourceClientId = configValidationResult.ClientId;
                InstallerConfigs.FailoverConfigSourceClientSecret = configValidationResult.ClientSecret;
                BossMsHostName = configValidationResult.HostName;

                InstallerConfigs.ClusterConfigMsApiClientId = configValidationResult.ClientId;
                InstallerConfigs.ClusterConfigMsApiClientSecret = configValidationResult.ClientSecret;
                InstallerConfigs.ClusterConfigMsApiUserName = configValidationResult.UserName;
                InstallerConfigs.ClusterConfigMsApiUserPassword = configValidationResult.UserPassword;

                var connectInfo = configValidationResult.ValidationResult.ConfigInformation?.SystemConfiguration;
                // A root certificate that fails validation is only logged.
                // ImportedRootCertificatePfx keeps its earlier value and the wizard still moves
                // on.
                try
                {
                    if (connectInfo != null)
                    {
                        var connectRoot = InstallerHelper.ValidateAndGetCert(connectInfo, ConfigCertificatePurposes.MsCa).Item1;
                        InstallerConfigs.ImportedRootCertificatePfx = connectRoot;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to validate root certificate received from Active Management Service");
                }

                // Requires a SOTICONNECTMS service entry with at least one certificate to import;
                // its first entry is switched to be requested from the active instance.
                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].CertificatesToImport[0].Mode = ServerCertificateMode.RequestFromActiveMs;
                // FailoverHttpCertIsNotProvided ends up true in two cases. Either the active
                // instance sent no HTTPS certificate, or it sent a store-loaded one whose
                // thumbprint has no valid match in this machine's My store, in which case the user
                // also sees a message.
                var failoverCert = connectInfo?.Certificates?.FirstOrDefault(x => x.Purpose == ConfigCertificatePurposes.MsHttps);
                if (failoverCert != null)
                {
                    FailoverHttpCertIsNotProvided = false;
                    var cert = failoverCert;
                    if (cert.LoadedFromStore)
                    {
                        var certSearchError = CertificateHelper.CheckStoreForValidCertByHash(cert.Thumbprint, StoreName.My, out var _);
                        if (!string.IsNullOrEmpty(certSearchError))
                        {
                            var message = string.Format(Resources.Certificate_FailedToFindHttpCertByHash, cert.Thumbprint ?? "?");
                            Log.Warning("{CertificateInformation}", message);
                            MessageBox.Show(message, Resources.Certificate2_NotFoundThumbprint_Title);
                            FailoverHttpCertIsNotProvided = true;
                        }
                    }
                }
                else
                {
                    FailoverHttpCertIsNotProvided = true;
                }

                // If the received configuration names a file store database, a connection string
                // is built for it and passed on. The second value returned by the builder is
                // discarded.
                var dbConfigFileStoreBase = connectInfo?.Databases?.FirstOrDefault(x => x.Purpose == ConfigDatabasePurposes.FileStore);
                if (dbConfigFileStoreBase != null)
                {
                    var (FileStoreConnectionString, _) = SQLHelper.BuildSQLConnectionStringLegacy(dbConfigFileStoreBase.UseWindowsIntegratedSecurity,
                        dbConfigFileStoreBase.ServerHost,
                        "DratavoConnectFileStoreService",
                        dbConfigFileStoreBase.UserId,
                        dbConfigFileStoreBase.UserPassword);
                    FetchAndApplyFileStoreSettingsFromDbIfRequired(FileStoreConnectionString);
                }

                // Navigation happens only for a Valid result, and only after every setting above
                // has been stored.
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

        /// <summary>
        /// The request is cancelled before leaving, so its result cannot act on a screen that is no
        /// longer shown.
        /// </summary>
        private void BtnBack_Click(object sender, EventArgs e)
        {
            CancelFailoverConfigRequest();
            Navigation.Back(this);
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // Next fetches and validates again even if Test already succeeded, and it advances
            // only from inside the handler.
            BeginRequestFailoverConfig(AcceptFailoverConfigAndGoNext);
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The request is cancelled and the application closed only if the user confirms the
            // exit.
            if (MaybeExit(this))
            {
                CancelFailoverConfigRequest();
                Application.Exit();
            }
        }

        /// <summary>
        /// These handlers let the borderless form be dragged with the mouse by forwarding to the
        /// MouseDownDrag, MouseMoveDrag and MouseUpDrag helpers.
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
        /// Releases the designer components before the base form does its own cleanup.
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
        /// Creates the controls and loads their layout and texts from the form's resources. The
        /// host and credential inputs and Test are placed in panelFailoverConfig so one Enabled
        /// flag locks them all. The password and secret boxes mask their input, and button and
        /// mouse events are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ConfigureFailoverInstance));
            this.btnNext = new Button();
            this.btnCancel = new Button();
            this.label1 = new Label();
            this.btnViewLog = new Button();
            this.label2 = new Label();
            this.txtUserPassword = new TextBox();
            this.label3 = new Label();
            this.txtClientId = new TextBox();
            this.label4 = new Label();
            this.label5 = new Label();
            this.txtUserName = new TextBox();
            this.btnTest = new Button();
            this.lblTestResult = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.txtHostName = new TextBox();
            this.label8 = new Label();
            this.txtClientSecret = new TextBox();
            this.panelFailoverConfig = new Panel();
            this.btnBack = new Button();
            this.lblInfo = new Label();
            this.panelFailoverConfig.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnNext
            // 
            this.btnNext.BackColor = Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.ForeColor = Color.White;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = false;
            this.btnNext.Click += new EventHandler(this.BtnNext_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.ForeColor = SystemColors.ControlDarkDark;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new EventHandler(this.BtnCancel_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnViewLog
            // 
            this.btnViewLog.BackColor = Color.White;
            this.btnViewLog.Cursor = Cursors.Default;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnViewLog, "btnViewLog");
            this.btnViewLog.ForeColor = Color.SteelBlue;
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new EventHandler(this.BtnViewLog_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = Color.White;
            this.label2.Name = "label2";
            // 
            // txtUserPassword
            // 
            resources.ApplyResources(this.txtUserPassword, "txtUserPassword");
            this.txtUserPassword.Name = "txtUserPassword";
            this.txtUserPassword.UseSystemPasswordChar = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = Color.White;
            this.label3.Name = "label3";
            // 
            // txtClientId
            // 
            resources.ApplyResources(this.txtClientId, "txtClientId");
            this.txtClientId.Name = "txtClientId";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = Color.White;
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = Color.White;
            this.label5.Name = "label5";
            // 
            // txtUserName
            // 
            resources.ApplyResources(this.txtUserName, "txtUserName");
            this.txtUserName.Name = "txtUserName";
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
            // lblTestResult
            // 
            resources.ApplyResources(this.lblTestResult, "lblTestResult");
            this.lblTestResult.Name = "lblTestResult";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = Color.White;
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.BackColor = Color.White;
            this.label7.Name = "label7";
            // 
            // txtHostName
            // 
            resources.ApplyResources(this.txtHostName, "txtHostName");
            this.txtHostName.Name = "txtHostName";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.BackColor = Color.White;
            this.label8.Name = "label8";
            // 
            // txtClientSecret
            // 
            resources.ApplyResources(this.txtClientSecret, "txtClientSecret");
            this.txtClientSecret.Name = "txtClientSecret";
            this.txtClientSecret.UseSystemPasswordChar = true;
            // 
            // panelFailoverConfig
            // 
            this.panelFailoverConfig.Controls.Add(this.label4);
            this.panelFailoverConfig.Controls.Add(this.label8);
            this.panelFailoverConfig.Controls.Add(this.txtClientId);
            this.panelFailoverConfig.Controls.Add(this.txtClientSecret);
            this.panelFailoverConfig.Controls.Add(this.label3);
            this.panelFailoverConfig.Controls.Add(this.label6);
            this.panelFailoverConfig.Controls.Add(this.txtUserPassword);
            this.panelFailoverConfig.Controls.Add(this.label7);
            this.panelFailoverConfig.Controls.Add(this.label2);
            this.panelFailoverConfig.Controls.Add(this.txtHostName);
            this.panelFailoverConfig.Controls.Add(this.txtUserName);
            this.panelFailoverConfig.Controls.Add(this.label5);
            this.panelFailoverConfig.Controls.Add(this.btnTest);
            resources.ApplyResources(this.panelFailoverConfig, "panelFailoverConfig");
            this.panelFailoverConfig.Name = "panelFailoverConfig";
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
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.BackColor = SystemColors.HighlightText;
            this.lblInfo.Name = "lblInfo";
            // 
            // ConfigureFailoverInstance
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = SystemColors.ButtonHighlight;
            this.BackgroundImage = Resources.installer_background;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.panelFailoverConfig);
            this.Controls.Add(this.lblTestResult);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "ConfigureFailoverInstance";
            this.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new MouseEventHandler(this.OnMouseUp);
            this.panelFailoverConfig.ResumeLayout(false);
            this.panelFailoverConfig.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
