/*
 * Runs the export dialog for the selected connection. A random key is generated when the control
 * is built. The user must copy that key to the clipboard before Save is enabled, and saving passes
 * the chosen path and the same key to MainViewModel.ExportConfiguration. Each export from one
 * control instance reuses that key.
 */
using CloudLinkAdminUtility.Utils;
using CloudLinkAdminUtility.ViewModels;
using Microsoft.Win32;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.NetStandard.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CloudLinkAdminUtility.Controls
{
    /// <summary>
    /// Interaction logic for ExportConfigurationControl.xaml
    /// </summary>
    public partial class ExportConfigurationControl : UserControl
    {
        private string _securityKey;
        public ExportConfigurationControl()
        {
            InitializeComponent();
            // Save stays disabled until CopySecurityKey runs, so no export can be written before
            // the key has been placed on the clipboard.
            btn_save.IsEnabled = false;
            _securityKey = TextUtils.GetRandomBase64Text(128);
        }

        private ConfigurationViewModel Model
        {
            get { return (ConfigurationViewModel)this.DataContext; }
        }

        private void OpenSaveConfigurationDialog(object sender, RoutedEventArgs e)
        {
            // Configure save file dialog box
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Configuration files (*.clacnf)|*.clacnf"; // Filter files by extension
            dlg.Title = "Export Configuration";
            dlg.DefaultExt = ".clacnf";
            // ShowDialog returns a nullable bool, and GetValueOrDefault treats both null and false
            // as a cancelled dialog, which skips the export.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                ExportConfiguration(dlg.FileName);
            }
        }
        private void ExportConfiguration(string filePath)
        {
            try
            {
                // The selection is looked up again when saving and stops with a prompt if nothing
                // matches, instead of passing a null item on.
                CloudLinkAgentConfigurationData? item = Model.Connections.FirstOrDefault(c => c.AgentIdentifier.Equals(Model.SelectedConnection));
                if (item == null)
                {
                    MessageBox.Show(Properties.Resources.SelectConnectionMsg, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                MainViewModel.Instance.ExportConfiguration(item.AgentName, filePath, _securityKey);
            }
            catch (Exception ex)
            {
                AdminUtils.ProcessError(ex);
                MessageBox.Show(Properties.Resources.ExportConnectionErrorMsg + string.Format(Properties.Resources.LogPathMsg, AdminUtils.logPath), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        private void CopySecurityKey(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(_securityKey);
            btn_copy.Content = "Copied to Clipboard";
            btn_save.IsEnabled = true;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The "ExportConnection" key matches the Name that ConfigurationControl gives this
            // control's window when it opens it.
            MainViewModel.Instance.CloseWindow("ExportConnection", string.Empty);
        }
    }
    }
