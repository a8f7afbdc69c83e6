/*
 * Handles the bottom button row: Apply, Cancel and Help each forward to the shared MainViewModel
 * singleton, and Apply also confirms success in a message box.
 */
using CloudLinkAdminUtility.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace CloudLinkAdminUtility.Controls
{
	/// <summary>
	/// Interaction logic for BottomPanelControl.xaml
	/// </summary>
	public partial class BottomPanelControl : UserControl
	{
		public BottomPanelControl()
		{
			InitializeComponent();
		}

		private void OnApply(object sender, RoutedEventArgs e)
		{			
			// SaveConfiguration runs before Save, and the confirmation box is reached only if
			// neither call throws.
			MainViewModel.Instance.SaveConfiguration();
			MainViewModel.Instance.Save();

			MainWindow.Instance.ShowMessageBox(Properties.Resources.ConfigurationApplied, Properties.Resources.InfoTitle, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			MainViewModel.Instance.Exit();
		}

		private void OnHelp(object sender, RoutedEventArgs e)
		{
			MainViewModel.Instance.Help();
		}
	}
}
