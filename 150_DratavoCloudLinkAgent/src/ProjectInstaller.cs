/*
 * Registers the agent as an automatically started Windows service running as LocalSystem. Install
 * tooling finds this class through its RunInstaller attribute, and the constructor builds both
 * child installers. The resource-based service name then replaces the hard-coded one just before
 * both install and uninstall.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

using Dratavo.CloudLink.Agent.Properties;

namespace Dratavo.CloudLink.Agent
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller CloudLinkAgentServiceProcessInstaller;
        private ServiceInstaller CloudLinkAgentServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs just before registration and removal, so the resource values replace the hard-coded name and
        /// description set in InitializeComponent.
        /// </summary>
        private void CloudLinkAgentServiceInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            // Set the service description from the resource file
            CloudLinkAgentServiceInstaller.Description = Resources.ServiceNameWithCompany;
            // Install and uninstall both run this handler, so removal looks for the same service
            // name that registration used. DisplayName keeps its hard-coded value.
            CloudLinkAgentServiceInstaller.ServiceName = Resources.ServiceName;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Username and Password stay null because the LocalSystem account needs no credentials.
        /// </summary>
        private void InitializeComponent()
        {
            CloudLinkAgentServiceProcessInstaller = new ServiceProcessInstaller();
            CloudLinkAgentServiceInstaller = new ServiceInstaller();

            CloudLinkAgentServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            CloudLinkAgentServiceProcessInstaller.Password = null;
            CloudLinkAgentServiceProcessInstaller.Username = null;

            CloudLinkAgentServiceInstaller.Description = "DRATAVO Cloud Link Agent Service";
            CloudLinkAgentServiceInstaller.DisplayName = "DRATAVO Cloud Link Agent Service";
            CloudLinkAgentServiceInstaller.ServiceName = "DRATAVO Cloud Link Agent Service";
            CloudLinkAgentServiceInstaller.StartType = ServiceStartMode.Automatic;
            
            CloudLinkAgentServiceInstaller.BeforeInstall += CloudLinkAgentServiceInstaller_BeforeInstall;
            CloudLinkAgentServiceInstaller.BeforeUninstall += CloudLinkAgentServiceInstaller_BeforeInstall;

            Installers.AddRange(new Installer[] { CloudLinkAgentServiceProcessInstaller, CloudLinkAgentServiceInstaller });
        }
    }
}
