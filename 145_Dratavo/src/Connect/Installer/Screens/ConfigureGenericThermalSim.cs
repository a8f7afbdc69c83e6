/*
 * An installer wizard screen collects the server address, port, username and password for the
 * SOTICONNECTSIMGENTHERMAL service and stores them as that service's config overrides in the
 * shared InstallerConfigs. Instance keeps one form alive and fills in blank defaults each time it
 * is read. On Load during an update, the form reads the service's existing app settings JSON,
 * decrypts the stored password and prefills the inputs. Next validates the inputs, rewrites the
 * overrides and then moves on, while Back, Cancel and window dragging are handed to the base form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Properties;
#pragma warning disable CA1416
namespace Dratavo.Connect.Installer.Screens;

public class ConfigureGenericThermalSim : BaseInstallForm
{
    /// <summary>
    /// One shared form, so text typed here is still there when the user goes Back and then returns.
    /// </summary>
    private static ConfigureGenericThermalSim instance;
    private static readonly ILogger Log = Serilog.Log.ForContext<ConfigureGenericThermalSim>();

    /// <summary>
    /// Settings key for a password kept unencrypted, read only as a fallback when decryption gives
    /// nothing.
    /// </summary>
    private const string UnsecuredPasswordConfigName = "Password";

    IContainer components;
    Button btnNext;
    Button btnBack;
    Button btnCancel;
    Button btnViewLog;
    Label label7;
    Label label3;
    Label lblAddress;
    Label lblPort;
    TextBox txtPort;
    TextBox txtServer;
    Label label2;
    Label label1;
    TextBox txtHttpPassword;
    Label lblHttpPassword;
    TextBox txtHttpUsername;
    Label lblHttpUsername;

    ConfigureGenericThermalSim()
    {
        InitializeComponent();
        StyleButton(btnBack, ButtonTypeEnum.BACK);
        StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
        StyleButton(btnNext, ButtonTypeEnum.NEXT);
        // Prefill runs on Load, before the user can edit, so values read from disk don't overwrite
        // typed input.
        Load += PrepopulateInputsOnUpdate;
    }

    internal static ConfigureGenericThermalSim Instance
    {
        get
        {
            instance ??= new ConfigureGenericThermalSim();
            // Defaults are written only into blank boxes, so reading Instance again keeps whatever
            // the user typed.
            if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install &&
                string.IsNullOrWhiteSpace(instance.txtServer.Text))
            {
                instance.txtServer.Text = InstallerConfigs.InstanceHostName;
            }

            if (string.IsNullOrWhiteSpace(instance.txtPort.Text))
            {
                // If the service has no entry or no "Port" override, the port falls back to 5682.
                if (InstallerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL, out var window) &&
                    window.ConfigOverrides.TryGetValue("Port", out var port))
                {
                    instance.txtPort.Text = port;
                }
                else
                {
                    instance.txtPort.Text = 5682.ToString();
                }
            }

            return instance;
        }
    }

    private void PrepopulateInputsOnUpdate(object sender, EventArgs eventArgs)
    {
        var installerConfigs = InstallerConfigs;
        // A fresh install keeps the defaults; only an update of this service reads the settings
        // already installed.
        if (!installerConfigs.SetupMethod.IsUpdate() ||
            !installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL].Install)
        {
            return;
        }

        try
        {
            // The finally block restores the cursor even if reading the file throws.
            Cursor = Cursors.WaitCursor;
            var jsonPath = Paths.GetPathForAppConfigJson(installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL].AppSettingsDestinationPath);
            PrefillFromAppConfig(jsonPath);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not pre-populate generic thermal sim inputs");
        }
        finally
        {
            Cursor = Cursors.Default;
        }
    }

    private void PrefillFromAppConfig(string jsonPath)
    {
        if (string.IsNullOrWhiteSpace(jsonPath))
        {
            return;
        }

        // Any exception stops the remaining fields from being filled, but fields already set keep
        // their values.
        try
        {
            var jsonConfig = new JsonConfig(Log.Wrap());
            var settingsToCheck = new List<string> { "ServerAddress", "Port", "UserName", "PasswordSecured", "encryptionKeySecured", "encryptionCertificateFileName", UnsecuredPasswordConfigName };
            // Values are read from the "AppSettings" section of the JSON file.
            var configKeyValuePairs = jsonConfig.ExtractSettingFromJsonFile<string>(jsonPath, settingsToCheck, "AppSettings");

            txtServer.Text = new Uri(configKeyValuePairs["ServerAddress"]).Host;
            txtPort.Text = configKeyValuePairs["Port"];
            txtHttpUsername.Text = configKeyValuePairs["UserName"];

            // The key and certificate file name come from the same file, so the password is
            // decrypted with whatever that install used.
            var encryptionUtility = new ConfigEncryptionUtility(configKeyValuePairs["encryptionKeySecured"], configKeyValuePairs["encryptionCertificateFileName"]);
            txtHttpPassword.Text = encryptionUtility.DecryptConfigValue(configKeyValuePairs["PasswordSecured"]);

            // An empty decrypted value falls back to the unencrypted "Password" entry if it
            // exists.
            if (string.IsNullOrEmpty(txtHttpPassword.Text) && configKeyValuePairs.TryGetValue(UnsecuredPasswordConfigName, out var bufferOldPassword))
            {
                txtHttpPassword.Text = bufferOldPassword;
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not pre-populate generic thermal sim inputs");
        }
    }

    private bool ValidateAndSaveChoices()
    {
        if (string.IsNullOrWhiteSpace(txtServer.Text))
        {
            MessageBox.Show(Resources.ConfigureGenericThermalSim_AddressRequired);
            return false;
        }

        if (string.IsNullOrWhiteSpace(txtPort.Text))
        {
            MessageBox.Show(Resources.ConfigureGenericThermalSim_PortRequired);
            return false;
        }

        if (string.IsNullOrWhiteSpace(txtHttpPassword.Text) || string.IsNullOrWhiteSpace(txtHttpUsername.Text))
        {
            MessageBox.Show(Resources.ConfigureGenericThermalSim_UserOrPassRequired);
            return false;
        }

        var fullAddress = txtServer.Text;
        var splitted = fullAddress.Split(new[] { "://" }, StringSplitOptions.None);
        if (splitted.Length > 1)
        {
            txtServer.Text = splitted[1];
        }

        if (!Uri.TryCreate($"https://{txtServer.Text}:{txtPort.Text}/", UriKind.Absolute, out var resultUri) ||
            resultUri.Scheme != Uri.UriSchemeHttps)
        {
            MessageBox.Show(Resources.ConfigureWHR_ValidUrl);
            return false;
        }

        // Each override is written only after all checks pass, so a failed Next leaves the earlier
        // saved values as they were.
        InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL].ConfigOverrides["ServerAddress"] = "https://" + txtServer.Text;
        InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL].ConfigOverrides["Port"] = txtPort.Text;
        InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL].ConfigOverrides["UserName"] = txtHttpUsername.Text;
        InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL].ConfigOverrides["PasswordSecured"] = txtHttpPassword.Text;

        return true;
    }

    void BtnViewLog_Click(object sender, EventArgs e)
    {
        ViewLog();
    }

    void BtnBack_Click(object sender, EventArgs e)
    {
        Navigation.Back(this);
    }

    void BtnNext_Click(object sender, EventArgs e)
    {
        // Moving forward depends on a successful save; a failed check shows its message and keeps
        // the user on this screen.
        if (ValidateAndSaveChoices())
        {
            Navigation.Next(this);
        }
    }

    void BtnCancel_Click(
        object sender,
        EventArgs e
    )
    {
        // The app exits only when MaybeExit returns true.
        if (MaybeExit(this))
        {
            Application.Exit();
        }
    }

    /// <summary>
    /// The form has no border, so these handlers pass mouse events to the base form's drag logic to
    /// let the user move the window.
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

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the controls and takes text, size and position from the form's resources, keyed by
    /// each control's name.
    /// </summary>
    void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(ConfigureGenericThermalSim));
        btnViewLog = new Button();
        btnCancel = new Button();
        btnBack = new Button();
        btnNext = new Button();
        label7 = new Label();
        label3 = new Label();
        lblAddress = new Label();
        lblPort = new Label();
        txtPort = new TextBox();
        txtServer = new TextBox();
        label2 = new Label();
        label1 = new Label();
        txtHttpPassword = new TextBox();
        lblHttpPassword = new Label();
        txtHttpUsername = new TextBox();
        lblHttpUsername = new Label();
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
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += BtnCancel_Click;
        //
        // btnBack
        //
        btnBack.BackColor = Color.White;
        btnBack.FlatAppearance.BorderSize = 0;
        resources.ApplyResources(btnBack, "btnBack");
        btnBack.ForeColor = SystemColors.ControlDarkDark;
        btnBack.Name = "btnBack";
        btnBack.UseVisualStyleBackColor = true;
        btnBack.Click += BtnBack_Click;
        //
        // btnNext
        //
        btnNext.BackColor = Color.LightSeaGreen;
        btnNext.FlatAppearance.BorderSize = 0;
        resources.ApplyResources(btnNext, "btnNext");
        btnNext.ForeColor = Color.White;
        btnNext.Name = "btnNext";
        btnNext.UseVisualStyleBackColor = true;
        btnNext.Click += BtnNext_Click;
        //
        // label7
        //
        resources.ApplyResources(label7, "label7");
        label7.Name = "label7";
        //
        // label3
        //
        resources.ApplyResources(label3, "label3");
        label3.Name = "label3";
        //
        // lblAddress
        //
        resources.ApplyResources(lblAddress, "lblAddress");
        lblAddress.Name = "lblAddress";
        //
        // lblPort
        //
        resources.ApplyResources(lblPort, "lblPort");
        lblPort.Name = "lblPort";
        //
        // txtPort
        //
        resources.ApplyResources(txtPort, "txtPort");
        txtPort.Name = "txtPort";
        //
        // txtServer
        //
        resources.ApplyResources(txtServer, "txtServer");
        txtServer.Name = "txtServer";
        //
        // label2
        //
        resources.ApplyResources(label2, "label2");
        label2.Name = "label2";
        //
        // label1
        //
        resources.ApplyResources(label1, "label1");
        label1.Name = "label1";
        //
        // txtHttpPassword
        //
        resources.ApplyResources(txtHttpPassword, "txtHttpPassword");
        txtHttpPassword.Name = "txtHttpPassword";
        txtHttpPassword.UseSystemPasswordChar = true;
        //
        // lblHttpPassword
        //
        resources.ApplyResources(lblHttpPassword, "lblHttpPassword");
        lblHttpPassword.Name = "lblHttpPassword";
        //
        // txtHttpUsername
        //
        resources.ApplyResources(txtHttpUsername, "txtHttpUsername");
        txtHttpUsername.Name = "txtHttpUsername";
        //
        // lblHttpUsername
        //
        resources.ApplyResources(lblHttpUsername, "lblHttpUsername");
        lblHttpUsername.Name = "lblHttpUsername";
        //
        // ConfigureGenericThermalSim
        //
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = SystemColors.ButtonHighlight;
        BackgroundImage = Resources.installer_background;
        Controls.Add(txtHttpPassword);
        Controls.Add(lblHttpPassword);
        Controls.Add(txtHttpUsername);
        Controls.Add(lblHttpUsername);
        Controls.Add(label1);
        Controls.Add(label2);
        Controls.Add(txtServer);
        Controls.Add(txtPort);
        Controls.Add(lblPort);
        Controls.Add(lblAddress);
        Controls.Add(label3);
        Controls.Add(label7);
        Controls.Add(btnViewLog);
        Controls.Add(btnCancel);
        Controls.Add(btnBack);
        Controls.Add(btnNext);
        FormBorderStyle = FormBorderStyle.None;
        MaximizeBox = false;
        Name = "ConfigureGenericThermalSim";
        MouseDown += OnMouseDown;
        MouseMove += OnMouseMove;
        MouseUp += OnMouseUp;
        ResumeLayout(false);
        PerformLayout();
    }
}
