using System.Windows;

namespace CloudLinkAdminUtility.Views
{
	/// <summary>
	/// Dialog hosting the AddConnectionControl; its Name is set by the opener so that MainViewModel.CloseWindow finds it.
	/// </summary>
	public partial class AddConnectionWindow : Window
	{
		public AddConnectionWindow()
		{
			InitializeComponent();
		}
	}
}
