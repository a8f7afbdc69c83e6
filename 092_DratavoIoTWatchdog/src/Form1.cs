/*
 * Shows one row per configured Windows service and keeps its display name, status, error text and
 * Start/Stop buttons current. The constructor loads the config list and has
 * WatchedServiceInfoManager build the rows. It then runs one refresh on the UI thread and starts a
 * 500 ms timer whose ticks refresh again from a thread-pool thread. RefreshServiceStatus works out
 * values per service and hands every control write to the AnyThread helpers, which marshal to the
 * UI thread when needed. The refreshInProgress flag keeps timer refreshes from overlapping, and
 * buttons are only enabled when the process runs as administrator.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ServiceProcess;
using System.Timers;
using System.Windows.Forms;

namespace Dratavo.IoT.Watchdog
{
    public class Form1 : Form
    {
        /// <summary>
        /// Owns the rows; every refresh walks its WatchedServices list.
        /// </summary>
        private WatchedServiceInfoManager manager;
        /// <summary>
        /// Set once in the constructor; decides whether refreshes touch the Start/Stop buttons.
        /// </summary>
        private bool isAdministrator;
        /// <summary>
        /// 1 while a timer-driven refresh runs, 0 otherwise; changed only through
        /// Interlocked.Exchange.
        /// </summary>
        private int refreshInProgress;
        public Form1()
        {
            InitializeComponent();
            // For non-administrators the warning label stays visible and the buttons are never
            // enabled.
            if (Form1.IsAdministrator())
            {
                this.isAdministrator = true;
                this.lblAdministrator.Visible = false;
            }
            else
            {
                this.isAdministrator = false;
            }

            // Ensure the form is nice and big so we can read our lables.
            this.SpaceOutLabels();

            // Must run before Services is read, since the property stays unset until then.
            Configuration.ConfigHelper.Initialize();
            List<Configuration.ServiceConfig> listOfServices = Configuration.ConfigHelper.Services;
            this.manager = new WatchedServiceInfoManager(this);
            // Rows are added in config order, and the manager places each one below the previous.
            foreach(Configuration.ServiceConfig service in listOfServices)
            {
                manager.AddService(service.ServiceName, service.ComputerName);
            }

            // The first refresh runs synchronously on the UI thread, so rows show real values
            // before the timer's first tick.
            RefreshServiceStatus();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so every control update
            // goes through the AnyThread helpers. A tick that comes while a slow refresh, such as
            // one against a remote host, is still running is skipped.
            System.Timers.Timer aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);

            // Set the interval to half a second (500 milliseconds).
            aTimer.Interval = 500;
            aTimer.Enabled = true;
        }

        /// <summary>
        /// Make sure window is big enough to see labels across the top;
        /// </summary>
        private void SpaceOutLabels()
        {
            // Replaces the designer size and header positions so the headers line up with the row
            // columns built from the same Dimensions constants.
            Width = Dimensions.TotalFormWidth;
            Height = Dimensions.TotalFormHeight;


            // Position lables for readability:
            this.lblConfiguredServiceName.Location = new System.Drawing.Point(Dimensions.XPosConfiguredServiceName, Dimensions.YPosLabelHeaders);
            this.lblServiceDisplayName.Location = new System.Drawing.Point(Dimensions.XPosServiceDisplayName, Dimensions.YPosLabelHeaders);
            this.lblComputerName.Location = new System.Drawing.Point(Dimensions.XPosComputerName, Dimensions.YPosLabelHeaders);
            this.lblStatus.Location = new System.Drawing.Point(Dimensions.XPosStatus, Dimensions.YPosLabelHeaders);
        }

        /// <summary>
        /// Exchange stores 1 and returns the previous value, so only the tick that saw 0 proceeds
        /// while the others return at once.
        /// </summary>
        private void OnTimedEvent(object? source, ElapsedEventArgs e)
        {
            // Skip this tick if the previous refresh has not finished yet.
            if (System.Threading.Interlocked.Exchange(ref this.refreshInProgress, 1) == 1)
            {
                return;
            }

            try
            {
                this.RefreshServiceStatus();
            }
            finally
            {
                // Resetting the flag in finally matters: if a refresh threw and the flag stayed 1,
                // every later tick would be skipped.
                System.Threading.Interlocked.Exchange(ref this.refreshInProgress, 0);
            }

        }

        /// <summary>
        /// Go through every service, and update it's status
        /// </summary>
        private void RefreshServiceStatus()
        {
            foreach (WatchedServiceInfo service in this.manager.WatchedServices)
            {
                // Discards the values ServiceController has cached, so DisplayName and Status
                // below are queried afresh on this tick.
                service.SC.Refresh();
                // These defaults describe failure (no buttons, "N/A", pink) and stay in place if a
                // read below throws.
                bool btnStartEnabled = false;
                bool btnStopEnabled = false;
                string displayName = "N/A";
                string status = "N/A";
                string error = string.Empty;
                MessageType messageTypeServiceDisplayName = MessageType.BAD;
                MessageType messageTypeStatus = MessageType.BAD;
                try
                {
                    displayName = service.SC.DisplayName; //This can throw even if status is valid. Flag your service as not installed.
                    messageTypeServiceDisplayName = MessageType.NEUTRAL;
                    var statusEnum = service.SC.Status;
                    status = statusEnum.ToString();
                    // Running gives green with Stop available. StartPending gives white with no
                    // button. Stopped gives pink with Start available. Any other state, such as
                    // StopPending or Paused, gives pink with no button.
                    switch (statusEnum)
                    {
                        case System.ServiceProcess.ServiceControllerStatus.Running:
                            messageTypeStatus = MessageType.GOOD;
                            btnStopEnabled = true;
                            break;
                        case System.ServiceProcess.ServiceControllerStatus.StartPending:
                            messageTypeStatus = MessageType.NEUTRAL;
                            break;
                        case System.ServiceProcess.ServiceControllerStatus.Stopped:
                            messageTypeStatus = MessageType.BAD;
                            btnStartEnabled = true;
                            break;
                        default:
                            messageTypeStatus = MessageType.BAD;
                            break;
                    }

                    var x = service.SC.ServiceName;
                }
                catch (System.Exception ex)
                {
                    error = ex.Message;
                }

                this.SetTextOnControlAnyThread(service.TbStatus, status, messageTypeStatus);
                this.SetTextOnControlAnyThread(service.TbServiceDisplayName, displayName, messageTypeServiceDisplayName);
                // LEAVEIT keeps the label's red text colour; an empty error string clears the
                // previous message.
                this.SetTextOnControlAnyThread(service.LblError, error, MessageType.LEAVEIT);

                // Buttons start disabled and their click handlers disable them, so this re-enables
                // the right one from the new status on each tick.
                if (this.isAdministrator)
                {
                    this.EnableControlAnyThread(service.BStop, btnStopEnabled);
                    this.EnableControlAnyThread(service.BStart, btnStartEnabled);
                }
            }
        }

        /// <summary>
        /// Control.Invoke runs the update on the UI thread and blocks the timer thread until it
        /// finishes; calls already on the UI thread, such as the constructor's refresh, update
        /// directly.
        /// </summary>
        private void SetTextOnControlAnyThread(Control c, string text, MessageType messageType)
        {
            if (c.InvokeRequired)
            {
                c.Invoke(new Action(() => SetTextOnControl(c, text, messageType)));
            }
            else
            {
                SetTextOnControl(c, text, messageType);
            }
        }

        /// <summary>
        /// LEAVEIT and any unlisted value change only the text, not the back colour.
        /// </summary>
        private void SetTextOnControl(Control c, string text, MessageType messageType)
        {
            c.Text = text;
            switch (messageType)
            {
                case MessageType.GOOD:
                    c.BackColor = Color.LightGreen;
                    break;
                case MessageType.BAD:
                    c.BackColor = Color.Pink;
                    break;
                case MessageType.NEUTRAL:
                    c.BackColor = Color.White;
                    break;
                case MessageType.LEAVEIT:
                    break;
            }
        }

        private void EnableControlAnyThread(Control c, bool isEnabled)
        {
            if (c.InvokeRequired)
            {
                c.Invoke(new Action(() => EnableControl(c, isEnabled)));
            }
            else
            {
                EnableControl(c, isEnabled);
            }
        }

        /// <summary>
        /// Writes only on change, so a tick with an unchanged status leaves the button alone.
        /// </summary>
        private void EnableControl(Control c, bool isEnabled)
        {
            if (c.Enabled != isEnabled)
            {
                c.Enabled = isEnabled;
            }
        }

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role;
        /// under UAC a non-elevated process gets false.
        /// </summary>
        private static bool IsAdministrator()
        {
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Frees the designer container if present; base.Dispose then releases the form and the
        /// controls added to it, including the row controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblConfiguredServiceName = new System.Windows.Forms.Label();
            this.lblServiceDisplayName = new System.Windows.Forms.Label();
            this.lblComputerName = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblAdministrator = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblConfiguredServiceName
            // 
            this.lblConfiguredServiceName.AutoSize = true;
            this.lblConfiguredServiceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblConfiguredServiceName.Location = new System.Drawing.Point(32, 31);
            this.lblConfiguredServiceName.Name = "lblConfiguredServiceName";
            this.lblConfiguredServiceName.Size = new System.Drawing.Size(86, 13);
            this.lblConfiguredServiceName.TabIndex = 7;
            this.lblConfiguredServiceName.Text = "Service Name";
            // 
            // lblServiceDisplayName
            // 
            this.lblServiceDisplayName.AutoSize = true;
            this.lblServiceDisplayName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblServiceDisplayName.Location = new System.Drawing.Point(270, 31);
            this.lblServiceDisplayName.Name = "lblServiceDisplayName";
            this.lblServiceDisplayName.Size = new System.Drawing.Size(84, 13);
            this.lblServiceDisplayName.TabIndex = 8;
            this.lblServiceDisplayName.Text = "Display Name";
            // 
            // lblComputerName
            // 
            this.lblComputerName.AutoSize = true;
            this.lblComputerName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblComputerName.Location = new System.Drawing.Point(499, 31);
            this.lblComputerName.Name = "lblComputerName";
            this.lblComputerName.Size = new System.Drawing.Size(96, 13);
            this.lblComputerName.TabIndex = 9;
            this.lblComputerName.Text = "Computer Name";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblStatus.Location = new System.Drawing.Point(657, 31);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(43, 13);
            this.lblStatus.TabIndex = 10;
            this.lblStatus.Text = "Status";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(180, 137);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0, 13);
            this.label5.TabIndex = 11;
            // 
            // lblAdministrator
            // 
            this.lblAdministrator.AutoSize = true;
            this.lblAdministrator.ForeColor = System.Drawing.Color.Maroon;
            this.lblAdministrator.Location = new System.Drawing.Point(12, 9);
            this.lblAdministrator.Name = "lblAdministrator";
            this.lblAdministrator.Size = new System.Drawing.Size(254, 13);
            this.lblAdministrator.TabIndex = 12;
            this.lblAdministrator.Text = "Note: Some features require running as Administrator";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1228, 315);
            this.Controls.Add(this.lblAdministrator);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblComputerName);
            this.Controls.Add(this.lblServiceDisplayName);
            this.Controls.Add(this.lblConfiguredServiceName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "Form1";
            this.Text = "DRATAVO Connect Watchdog";
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblConfiguredServiceName;
        private System.Windows.Forms.Label lblServiceDisplayName;
        private System.Windows.Forms.Label lblComputerName;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblAdministrator;
    }
}
