using System;
using System.Windows;
using CloudLinkAdminUtility.Utils;
using CloudLinkAdminUtility.ViewModels;

namespace CloudLinkAdminUtility
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml: hosts the panels and shows messages for the view models.
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			Instance = this;
			InitializeComponent();
			DataContext = MainViewModel.Instance;
		}

		public static MainWindow Instance { get; private set; }

		public void ShowMessageBox(string message, string title, MessageBoxButton button, MessageBoxImage image)
		{
			MessageBox.Show(this, message, title, button, image);
		}

		public MessageBoxResult ShowPrompt(string message, string title, MessageBoxButton button, MessageBoxImage image)
		{
			return MessageBox.Show(this, message, title ?? Title, button, image);
		}

		/// <summary>
		/// Reads the agent configuration beside the program into the panels.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				MainViewModel.Instance.Load();
			}
			catch (Exception ex)
			{
				AdminUtils.ProcessError(ex);
				ShowMessageBox(ex.Message + Environment.NewLine + string.Format(Properties.Resources.LogPathMsg, AdminUtils.logPath), Properties.Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
