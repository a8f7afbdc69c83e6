/*
 * Collects an admin username and password and, once the user confirms in a dialog, upserts that
 * admin user into the provider's installer configs. Each field change revalidates it and
 * re-evaluates whether SubmitCommand can run. The inputs are cleared only when the dialog reports
 * the action completed.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class InjectAdminUserInputViewModel(
    DialogService            dialogService,
    InstallerConfigsProvider installerConfigsProvider) : ViewModelBase
{
    private DialogService            DialogService             { get; } = dialogService;
    private InstallerConfigsProvider installerConfigsProvider  { get; } = installerConfigsProvider;

    /// <summary>
    /// The generated Username property validates on every set and re-queries SubmitCommand's
    /// CanExecute.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    [CustomRequired]
    private string _username;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    [CustomRequired]
    private string _password;

    [RelayCommand(CanExecute = nameof(ValidatedWithoutErrorDisplay))]
    public async Task SubmitAsync()
    {
        // Validating all properties catches fields the user never edited, which per-change
        // validation would miss.
        ValidateAllProperties();
        if (HasErrors)
        {
            return;
        }

        var actionTitle   = App.Translation("InjectAdmin_ActionTitle");
        var confirmMessage = App.Translation("Common_ConfirmMessage");

        var actionCompleted = await DialogService.AskConfirmActionAsync(
            actionTitle,
            confirmMessage,
            async (_) =>
            {
                // The new or updated admin is flagged to change this password on first use.
                InstallerExtras.UpsertAdminUser(
                    installerConfigsProvider.Configs,
                    Username,
                    Password,
                    mustChangePassword: true,
                    out var result);
                // Any code other than None is turned into an exception thrown out of the confirm
                // callback.
                if (result != InstallerErrorCode.None)
                {
                    throw new Exception($"Failed with error code: {result}");
                }
            });

        if (actionCompleted)
        {
            ClearInputs();
        }
    }

    private void ClearInputs()
    {
        Username = string.Empty;
        Password = string.Empty;
        // Setting the fields to empty revalidates them, so this drops the resulting errors and the
        // blank form is not shown as invalid.
        ClearErrors();
    }
}
