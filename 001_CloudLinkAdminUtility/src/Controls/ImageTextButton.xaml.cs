/*
 * The code-behind only loads the XAML layout and adds no logic of its own.
 */
using System.Windows.Controls;

#nullable disable
namespace CloudLinkAdminUtility.Controls;

/// <summary>Interaction logic for ImageTextButton.xaml</summary>
public partial class ImageTextButton : UserControl
{
  public ImageTextButton() => this.InitializeComponent();
}
