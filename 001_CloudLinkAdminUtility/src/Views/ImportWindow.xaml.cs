using System.Windows;

namespace CloudLinkAdminUtility.Views
{
	/// <summary>
	/// Dialog hosting the ImportConfiguration; its Name is set by the opener so that MainViewModel.CloseWindow finds it.
	/// </summary>
	public partial class ImportWindow : Window
	{
		public ImportWindow()
		{
			InitializeComponent();
		}
	}
}
