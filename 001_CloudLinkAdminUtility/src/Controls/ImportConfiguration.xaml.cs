/*
 * Lets the user pick a .clacnf file and hands it, with the entered security key, to the main view
 * model for import. Browse must run first: it creates the dialog and records whether the user
 * confirmed it. Import does nothing until a confirmed dialog exists. Cancel closes the import
 * window through the main view model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CloudLinkAdminUtility.ViewModels;
using Microsoft.Win32;

#nullable disable
namespace CloudLinkAdminUtility.Controls;

/// <summary>Interaction logic for ImportConfiguration.xaml</summary>
public partial class ImportConfiguration : UserControl
{
  private OpenFileDialog _dialog;
  private MessageBoxResult _dialogResult;

  public ImportConfiguration() => this.InitializeComponent();

  private ImportConfigurationViewModel Model
  {
    get => (ImportConfigurationViewModel) this.DataContext;
  }

  private void Import_Click(object sender, RoutedEventArgs e)
  {
    // Skips the import when Browse was never clicked or its dialog was cancelled.
    if (this._dialog == null || this._dialogResult != MessageBoxResult.OK)
      return;
    this.Model.FileName = this._dialog.FileName;
    MainViewModel.Instance.ImportConfiguration(this.Model.FileName, this.Model.SecurityKey);
  }

  private void Cancel_Click(object sender, RoutedEventArgs e)
  {
    MainViewModel.Instance.CloseWindow("ImportConnection", string.Empty);
  }

  private void Browse_Click(object sender, RoutedEventArgs e)
  {
    this._dialog = new OpenFileDialog()
    {
      Title = "Import Configuration",
      CheckFileExists = true,
      CheckPathExists = true,
      DefaultExt = ".clacnf",
      Filter = "Configuration files (*.clacnf)|*.clacnf",
      ReadOnlyChecked = true,
      ShowReadOnly = true,
      Multiselect = false
    };
    // FileOk copies the chosen path into the model while the dialog confirms the selection.
    this._dialog.FileOk += new CancelEventHandler(this.SetFileName);
    this._dialogResult = this._dialog.ShowDialog() == true ? MessageBoxResult.OK : MessageBoxResult.Cancel;
  }

  private void SetFileName(object sender, CancelEventArgs e)
  {
    this.Model.FileName = this._dialog.FileName;
  }
}
