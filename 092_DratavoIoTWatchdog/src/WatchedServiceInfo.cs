/*
 * Builds one service's row of controls on the given form at height yPos and holds the
 * ServiceController that Form1 polls for that service. The name, display-name, computer and status
 * boxes are disabled, so they only show values; Form1's refresh fills in the display name, status
 * and error label. Start and Stop begin disabled. Each click handler disables its own button,
 * checks the cached status and sends the command, leaving Form1's next refresh to re-enable
 * whichever button fits the new state.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using Dratavo.IoT.Watchdog.Configuration;


namespace Dratavo.IoT.Watchdog
{
    internal class WatchedServiceInfo
    {
        /// <summary>
        /// The configured name as given; the first textbox shows the same text.
        /// </summary>
        private string configuredServiceName;

        public WatchedServiceInfo(string configuredServiceName, string computerName, Form form, int yPos)
        {
            this.configuredServiceName = configuredServiceName;
            // Form1 reads this controller's properties inside a try, which turns an unknown
            // service or unreachable computer into the row's error text.
            this.SC = new System.ServiceProcess.ServiceController(configuredServiceName, computerName);
            this.TbConfiguredServiceName = new TextBox();
            TbConfiguredServiceName.Text = configuredServiceName;
            TbConfiguredServiceName.Width = Dimensions.WidthConfiguredServiceName;
            TbConfiguredServiceName.Location = new System.Drawing.Point(Dimensions.XPosConfiguredServiceName, yPos);
            // Disabled textboxes cannot be edited by the user; SetTextOnControl later recolours
            // the display-name and status boxes from this white.
            TbConfiguredServiceName.Enabled = false;
            TbConfiguredServiceName.BackColor = System.Drawing.Color.White;
            form.Controls.Add(this.TbConfiguredServiceName);

            this.TbServiceDisplayName = new TextBox();
            TbServiceDisplayName.Width = Dimensions.WidthServiceDisplayName;
            TbServiceDisplayName.Location = new System.Drawing.Point(Dimensions.XPosServiceDisplayName, yPos);
            TbServiceDisplayName.Enabled = false;
            TbServiceDisplayName.BackColor = System.Drawing.Color.White;
            form.Controls.Add(this.TbServiceDisplayName);

            this.TbComputerName = new TextBox();
            TbComputerName.Text = computerName;
            TbComputerName.Width = Dimensions.WidthComputerName;
            TbComputerName.Location = new System.Drawing.Point(Dimensions.XPosComputerName, yPos);
            TbComputerName.Enabled = false;
            TbComputerName.BackColor = System.Drawing.Color.White;
            form.Controls.Add(this.TbComputerName);

            this.TbStatus = new TextBox();
            TbStatus.Width = Dimensions.WidthStatus;
            TbStatus.Location = new System.Drawing.Point(Dimensions.XPosStatus, yPos);
            TbStatus.Enabled = false;
            TbStatus.BackColor = System.Drawing.Color.White;
            form.Controls.Add(this.TbStatus);

            this.BStart = new Button();
            BStart.Text = "Start";
            BStart.Width = Dimensions.WidthBtnStart;
            BStart.Location = new System.Drawing.Point(Dimensions.XPosBtnStart, yPos);
            BStart.Enabled = false;
            BStart.Click += (object sender, EventArgs e) =>
            {
                var btn = (Button)sender;
                // Disabling first stops a second click from sending another command before the
                // next refresh re-evaluates the buttons.
                btn.Enabled = false;
                // Status is the value cached at the last Refresh, normally from the timer within
                // the last half second; a service that is not Stopped is left alone.
                if (this.SC.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    try
                    {
                        // Start returns without waiting for the service, so later refreshes show
                        // StartPending and then Running.
                        this.SC.Start();
                    }
                    catch (System.Exception ex)
                    {
                        // With no inner exception the null-conditional chain yields null, which
                        // string concatenation treats as empty.
                        MessageBox.Show("Error " + ex.Message + " " + ex?.InnerException?.Message);
                    }
                }
            };
            form.Controls.Add(this.BStart);

            this.BStop = new Button();
            BStop.Text = "Stop";
            BStop.Width = Dimensions.WidthBtnStop;
            BStop.Location = new System.Drawing.Point(Dimensions.XPosBtnStop, yPos);
            BStop.Enabled = false;
            BStop.Click += (object sender, EventArgs eventargs) =>
            {
                var btn = (Button)sender;
                btn.Enabled = false;

                // Same guard as Start: only a Running service is sent Stop.
                if (this.SC.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    try
                    {
                        this.SC.Stop();
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show("Error " + ex.Message + " " + ex?.InnerException?.Message);
                    }
                }
            };
            form.Controls.Add(this.BStop);

            this.LblError = new System.Windows.Forms.Label();
            // Placeholder text that Form1's constructor refresh replaces with the error message or
            // an empty string.
            this.LblError.Text = "SDFDSF";
            this.LblError.AutoSize = true;
            this.LblError.ForeColor = System.Drawing.Color.Red;
            // Placed under its row at yPos + 40 − 16, so the first row at 50 gets its error label
            // at 74, above the next row at 90.
            this.LblError.Location = new System.Drawing.Point(Dimensions.XPosConfiguredServiceName,
                yPos + Dimensions.YSpaceBetweenRows - 16);
            form.Controls.Add(this.LblError);
        }

        /// <summary>
        /// Shared with Form1's refresh, which calls Refresh and reads its properties, and with the
        /// click handlers, which read Status.
        /// </summary>
        public ServiceController SC { get; set; }

        public TextBox TbConfiguredServiceName { get; set; }
        public TextBox TbServiceDisplayName { get; set; }
        public TextBox TbComputerName { get; set; }
        public TextBox TbStatus { get; set; }
        public Label LblError { get; set; }
        public Button BStart { get; set; }
        public Button BStop { get; set; }
    }
}
