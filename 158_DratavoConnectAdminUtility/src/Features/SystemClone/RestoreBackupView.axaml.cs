/*
 * Avalonia code-behind for the restore-backup view; it loads the markup and offers a handler that
 * clears a tree view's selection.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone
{
    public partial class RestoreBackupView : UserControl
    {
        public RestoreBackupView()
        {
            InitializeComponent();
        }

        // Prevent selection of TreeView
        private void TreeView_DisallowSelection(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is TreeView treeView)
            {
                // Clearing the item right after it changes undoes each pick.
                treeView.SelectedItem = null;
            }
        }
    }
}
