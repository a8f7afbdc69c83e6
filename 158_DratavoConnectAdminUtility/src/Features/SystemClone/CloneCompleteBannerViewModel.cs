/*
 * Holds the state of the result banner shown after a clone backup or restore. BackupSuccess,
 * RestoreSuccess and Error each overwrite every banner field and then make the banner visible. The
 * file name, password and success flag are computed from stored fields, and
 * NotifyPropertyChangedFor raises their change events whenever those fields change. The two
 * commands use the main window's launcher and clipboard.
 */
using Avalonia.Input.Platform;
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using MsBox.Avalonia;
using Dratavo.Connect.AdminUtility.ViewModels;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class CloneCompleteBannerViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _title;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Success))]
    private FAInfoBarSeverity _infoBarSeverity;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BackupFileName))]
    private string _backupFilePath;

    public string BackupFileName
    {
        // After RestoreSuccess or Error the path is null, so this returns null.
        get => Path.GetFileName(BackupFilePath);
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Password))]
    private byte[] _encryptionKey;

    public string Password
    {
        // The raw key bytes are shown as Base64, for example bytes {1,2,3} become "AQID". A null
        // key gives a null password.
        get => EncryptionKey == null ? null : Convert.ToBase64String(EncryptionKey);
    }

    [ObservableProperty]
    private string _message;

    [ObservableProperty]
    private bool _isVisible;

    public bool Success
    {
        // Error sets Warning severity, which makes this false.
        get => InfoBarSeverity == FAInfoBarSeverity.Success;
    }

    [RelayCommand]
    public async Task OpenBackupLocationFolderAsync()
    {
        try
        {
            var directory = Path.GetDirectoryName(BackupFilePath);
            // If BackupFilePath is null or relative, this throws and the catch below handles it.
            var uri = new Uri(directory, UriKind.Absolute);
            await App.MainWindow.Launcher.LaunchUriAsync(uri);
        }
        catch (Exception ex)
        {
            // Any failure, including one from the launcher, is shown in a modal dialog and is not
            // passed on from the command.
            var messageBox = MessageBoxManager.GetMessageBoxStandard(
                "Error",
                ex.Message,
                MsBox.Avalonia.Enums.ButtonEnum.Ok,
                MsBox.Avalonia.Enums.Icon.Error,
                null,
                WindowStartupLocation.CenterScreen);
            await messageBox.ShowWindowDialogAsync(App.MainWindow);
        }
    }

    [RelayCommand]
    public async Task ClipboardPasswordAsync()
    {
        // No password is set after a restore or an error, so there is nothing to copy.
        if (string.IsNullOrEmpty(Password))
        {
            return;
        }

        await App.MainWindow.Clipboard.SetTextAsync(Password);
    }

    public void BackupSuccess(string backupFilePath, byte[] encryptionKey)
    {
        Title = App.Translation("Common_OperationSuccess");
        InfoBarSeverity = FAInfoBarSeverity.Success;
        BackupFilePath = backupFilePath;
        EncryptionKey = encryptionKey;
        // Clears any message left from an earlier Error or RestoreSuccess.
        Message = null;
        IsVisible = true;
    }

    public void RestoreSuccess()
    {
        Title = App.Translation("Common_OperationSuccess");
        InfoBarSeverity = FAInfoBarSeverity.Success;
        // Clears backup details left from an earlier BackupSuccess.
        BackupFilePath = null;
        EncryptionKey = null;
        Message = App.Translation("Restore_SuccessMessage");
        IsVisible = true;
    }

    public void Error(string errorMessage)
    {
        Title = App.Translation("Common_OperationFailed");
        InfoBarSeverity = FAInfoBarSeverity.Warning;
        BackupFilePath = null;
        EncryptionKey = null;
        Message = errorMessage;
        IsVisible = true;
    }
}
