using System;
using System.Windows;
using CloudLinkAdminUtility.ViewModels;

namespace CloudLinkAdminUtility.Views
{
	/// <summary>
	/// Shown after the configuration is saved: (re)starts the agent service, installing it first when absent, then closes.
	/// </summary>
	public partial class ProgressDialog : Window
	{
		public ProgressDialog(Window owner)
		{
			InitializeComponent();
			Owner = owner;
		}

		private void OnContentRendered(object sender, EventArgs e)
		{
			MainViewModel.Instance.RestartService();
			Close();
		}
	}
}
