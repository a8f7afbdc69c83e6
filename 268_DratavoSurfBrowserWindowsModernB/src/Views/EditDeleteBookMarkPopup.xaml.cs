/*
 * Code-behind for the bookmark edit/delete popup. It loads its XAML content and adds one bindable
 * boolean, IsEditAllowed, backed by a dependency property.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EditDeleteBookMarkPopup.xaml
    /// </summary>
    public partial class EditDeleteBookMarkPopup : UserControl
    {
        /// <summary>
        /// It is registered with no metadata, so its default is false and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty IsEditAllowedProperty =
            DependencyProperty.Register(
                nameof(IsEditAllowed),
                typeof(bool),
                typeof(EditDeleteBookMarkPopup));

        public EditDeleteBookMarkPopup()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This is a CLR wrapper only. Bindings and styles set the dependency property directly and
        /// skip these accessors, so don't put extra logic here.
        /// </summary>
        public bool IsEditAllowed
        {
            get { return (bool)this.GetValue(IsEditAllowedProperty); }
            set { this.SetValue(IsEditAllowedProperty, value); }
        }
    }
}
