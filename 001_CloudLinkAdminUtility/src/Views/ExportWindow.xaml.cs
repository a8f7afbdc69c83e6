using System.Windows;

namespace CloudLinkAdminUtility.Views
{
	/// <summary>
	/// Dialog hosting the ExportConfigurationControl; its Name is set by the opener so that MainViewModel.CloseWindow finds it.
	/// </summary>
	public partial class ExportWindow : Window
	{
		public ExportWindow()
		{
			InitializeComponent();
		}
	}
}
