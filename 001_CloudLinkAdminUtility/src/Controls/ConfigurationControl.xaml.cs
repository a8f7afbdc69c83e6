/*
 * Backs the connection-management panel, where most actions act on the connection in the view
 * model's Connections list whose AgentIdentifier equals SelectedConnection. When no connection
 * matches, ValidSelection stops the action with a prompt. Remove asks for confirmation and then
 * persists the change through MainViewModel. Import, Add and Export open modal windows: Add and
 * Export are bound to the MainViewModel singleton, while Import gets its own new view model.
 * Errors while opening a dialog are logged through AdminUtils and reported together with the log
 * path.
 */
using CloudLinkAdminUtility.Data;
using CloudLinkAdminUtility.Utils;
using CloudLinkAdminUtility.ViewModels;
using CloudLinkAdminUtility.Views;
using Newtonsoft.Json;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CloudLinkAdminUtility.Controls
{
    /// <summary>
    /// Interaction logic for ConfigurationControl.xaml
    /// </summary>
    public partial class ConfigurationControl : UserControl
    {
        public ConfigurationControl()
        {
            InitializeComponent();          
        }

        /// <summary>
        /// Casts DataContext on every access, so it throws if the DataContext is some other type
        /// and returns null if none is set.
        /// </summary>
        private ConfigurationViewModel Model
        {
            get { return (ConfigurationViewModel)this.DataContext; }
        }

        private void RemoveConnection(object sender, RoutedEventArgs e)
        {
            // FirstOrDefault yields null when no connection has the selected identifier, and
            // ValidSelection turns that case into a prompt instead of a removal.
            CloudLinkAgentConfigurationData? item = Model.Connections.FirstOrDefault(c => c.AgentIdentifier.Equals(Model.SelectedConnection));
            if (ValidSelection(item))
            {
                var removeItem = MessageBox.Show(Properties.Resources.RemoveConnectionWarningMsg, "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if(removeItem == MessageBoxResult.OK)
                {
                    // The null-forgiving operator depends on ValidSelection, which returns true
                    // only for a non-null item; the change is saved only after the user confirms
                    // with OK.
                    Model.Connections.Remove(item!);
                    MainViewModel.Instance.SaveConfiguration();
                }
            }
        }

        private void OpenImportConfigurationDialog(object sender, RoutedEventArgs e)
        {
            try
            {
                ImportWindow dialog = new ImportWindow();
                // Unlike the Add and Export dialogs, Import gets a fresh view model on every open
                // rather than the shared MainViewModel instance.
                dialog.DataContext = new ImportConfigurationMainViewModel();
                dialog.Name = "ImportConnection";
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                AdminUtils.ProcessError(ex);
                MessageBox.Show(Properties.Resources.ImportConnectionErrorMsg + string.Format(Properties.Resources.LogPathMsg, AdminUtils.logPath), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void OpenAddConnectionDialog(object sender, RoutedEventArgs e)
        {
            try
            {
                AddConnectionWindow dialog = new AddConnectionWindow();
                dialog.DataContext = MainViewModel.Instance;
                // This name matches the "AddConnection" key that AddConnectionControl passes to
                // CloseWindow when it cancels or finishes adding.
                dialog.Name = "AddConnection";
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                AdminUtils.ProcessError(ex);
                MessageBox.Show(Properties.Resources.AddConnectionErrorMsg + string.Format(Properties.Resources.LogPathMsg, AdminUtils.logPath), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportConfiguration(object sender, RoutedEventArgs e)
        {
            // The selection is only checked here; the export window receives the shared view model
            // and looks the connection up again itself when saving.
            CloudLinkAgentConfigurationData? item = Model.Connections.FirstOrDefault(c => c.AgentIdentifier.Equals(Model.SelectedConnection));
            if (ValidSelection(item))
            {
                try
                {
                    ExportWindow dialog = new ExportWindow();
                    dialog.DataContext = MainViewModel.Instance;
                    dialog.Name = "ExportConnection";
                    dialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    AdminUtils.ProcessError(ex);
                    MessageBox.Show(Properties.Resources.ExportConnectionErrorMsg + string.Format(Properties.Resources.LogPathMsg, AdminUtils.logPath), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            
        }
        private static string GetText(CloudLinkAgentConfigurationData config)
        {
            var currentData = new OutboundConfiguration()
            {
                AgentName = config.AgentName,
                Application = config.Application,
                AgentIdentifier = config.AgentIdentifier,
                ConfigurationEndpoint = config.ConfigurationEndpoint,
                AuthorizationEndpoint = config.AuthorizationEndpoint,
                ClientCertificatesEndpoint = config.ClientCertificatesEndpoint,
                BrokerEndpoint = config.BrokerEndpoint
            };

            // Formatting.Indented gives text such as {, "AgentName": "a1", and }, each on its own
            // line. Braces and line breaks are trimmed from both ends, every double quote is
            // removed, and the rest is split on either break character with empty entries dropped,
            // so no blank lines come from a CR LF pair.
            var lines = (JsonConvert.SerializeObject(currentData, Formatting.Indented)).Trim(new[] { '{', '}', '\r', '\n' }).Replace("\"", "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Spaces are trimmed before commas, so the line  AgentName: a1, becomes AgentName: a1.
            // Any leading or trailing comma in a value is removed as well.
            var trimmedLines = lines.Select(l => l.Trim().Trim(','));

            return string.Join(Environment.NewLine, trimmedLines);
        }

        /// <summary>
        /// Shows the select-a-connection prompt itself when the item is null, so callers only need
        /// to check the returned flag.
        /// </summary>
        private bool ValidSelection(CloudLinkAgentConfigurationData? configuration)
        {
            bool valid = true;
            if (configuration == null)
            {
                valid = false;
                MessageBox.Show(Properties.Resources.SelectConnectionMsg, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return valid;
        }
        private void ViewConfiguration_Click(object sender, RoutedEventArgs e)
        {
            CloudLinkAgentConfigurationData? item = Model.Connections.FirstOrDefault(c => c.AgentIdentifier.Equals(Model.SelectedConnection));
            if (ValidSelection(item))
            {
                // GetText is given only the seven fields it copies into OutboundConfiguration, so
                // just those fields appear in the box.
                MessageBox.Show(GetText(item!), "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
