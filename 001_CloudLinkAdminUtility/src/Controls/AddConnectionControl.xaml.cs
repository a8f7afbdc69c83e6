using CloudLinkAdminUtility.Utils;
using CloudLinkAdminUtility.ViewModels;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CloudLinkAdminUtility.Controls
{
    /// <summary>
    /// Interaction logic for AddConnectionControl.xaml
    /// </summary>
    public partial class AddConnectionControl : UserControl
    {
        public AddConnectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cast of DataContext; the dialogs that host this control set it to
        /// MainViewModel.Instance, so this throws if the context is not a ConfigurationViewModel.
        /// </summary>
        private ConfigurationViewModel Model
        {
            get { return (ConfigurationViewModel)this.DataContext; }
        }

        private void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.CloseWindow("AddConnection", string.Empty);
        }
        private void Button_AddClick(object sender, RoutedEventArgs e)
        {
            // The initial instance is always replaced by the parse result or discarded on error,
            // so only the null check below matters.
            CloudLinkAgentConfigurationData? configuration = new CloudLinkAgentConfigurationData();
            try
            {
                if (string.IsNullOrEmpty(Model.ConfigurationText))
                    throw new ArgumentException("configuration");
                // Blocks the UI thread on the async parse; a failure surfaces as an exception and
                // is reported with the log path.
                configuration = CloudLinkAgentSetup.PrepareConfiguration(Model.ConfigurationText).Result;
            }
            catch(Exception ex)
            {
                AdminUtils.ProcessError(ex);
                MessageBox.Show(Properties.Resources.AddConnectionErrorMsg + string.Format(Properties.Resources.LogPathMsg, AdminUtils.logPath), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The parse can complete without throwing yet yield null, which gets a separate
            // message without the log path.
            if(configuration == null)
            {
                MessageBox.Show(Properties.Resources.AddConnectionErrorMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Agent name is the duplicate key: adding a connection whose name already exists
            // replaces the old entry instead of keeping both.
            CloudLinkAgentConfigurationData? duplicateConfig = Model.Connections.FirstOrDefault(c => c.AgentName.Equals(configuration.AgentName));
            if (duplicateConfig != null) 
            {
                Model.Connections.Remove(duplicateConfig);
            }
            Model.Connections.Add(configuration);
            // Persist before selecting, so the selection always refers to a connection that has
            // been saved.
            MainViewModel.Instance.SaveConfiguration();
            // Selection is by identifier, while duplicates are detected by name.
            Model.SelectedConnection = configuration.AgentIdentifier;

            // This setting is required to disable the OOP nameresolver and ensure the v3.1 in-process
            // namersolver is used to fallback to system resolution. Today the only reason we need this change is
            // DNS configuration based proxy servers. Otherwise for some reason most of the system environment 
            // variables are lost for the OOP service.
            // refer: https://stackoverflow.com/questions/78328218/grpc-net-client-giving-proxy-is-using-environment-variables-with-a-different-ma/78674680#78674680
            Environment.SetEnvironmentVariable("GRPC_DNS_RESOLVER", "native");

            // Clearing the text makes the next open of the dialog start empty, since the view
            // model outlives the window.
            Model.ConfigurationText = String.Empty;
            MainViewModel.Instance.CloseWindow("AddConnection", Properties.Resources.AddConnectionSuccessMsg);
        }
    }
}
