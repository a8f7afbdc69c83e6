using CloudLinkAdminUtility.ViewModels;
using System.Windows.Controls;

namespace CloudLinkAdminUtility.Controls
{
	/// <summary>
	/// Interaction logic for ComponentControl.xaml
	/// </summary>
	public partial class ComponentControl : UserControl
	{
		public ComponentControl()
		{			
			InitializeComponent();
		}
	}
}
