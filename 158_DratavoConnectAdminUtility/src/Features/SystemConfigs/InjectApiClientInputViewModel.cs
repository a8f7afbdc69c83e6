/*
 * Collects an API client id and secret, validates both, and writes them into the installer configs
 * through InstallerExtras.UpsertApiClient using the provider's configs and encryptor. The write
 * runs only as the action passed to the dialog service's confirmation, after the user confirms. A
 * non-None error code from the upsert becomes an exception inside that action. When the dialog
 * returns true, both inputs and their errors are cleared.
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

public partial class InjectApiClientInputViewModel : ViewModelBase
{
    private DialogService DialogService { get; }

    private InstallerConfigsProvider installerConfigsProvider { get; }

    public InjectApiClientInputViewModel(DialogService dialogService, InstallerConfigsProvider installerConfigsProvider)
    {
        DialogService = dialogService;
        this.installerConfigsProvider = installerConfigsProvider;
    }

    /// <summary>
    /// Each change re-validates the field and re-evaluates whether SubmitCommand can run.
    /// </summary>
    [ObservableProperty, NotifyDataErrorInfo, CustomRequired]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private string _clientId;

    [ObservableProperty, NotifyDataErrorInfo, CustomRequired]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private string _clientSecret;

    [RelayCommand(CanExecute = nameof(ValidatedWithoutErrorDisplay))]
    public async Task SubmitAsync()
    {
        // Runs all validators again so every field's errors are raised. Any error returns before
        // the dialog opens.
        ValidateAllProperties(true);
        if (HasErrors)
        {
            return;
        }

        var actionTitle = App.Translation("InjectApiClient_ActionTitle");
        var confirmMessage = App.Translation("Common_ConfirmMessage");

        // Only a true result from the dialog clears the inputs below.
        var isSaved = await DialogService.AskConfirmActionAsync(actionTitle, confirmMessage, async setStatus =>
        {
            var errorCode = InstallerErrorCode.None;
            InstallerExtras.UpsertApiClient(
                installerConfigsProvider.Configs,
                installerConfigsProvider.Encryptor,
                ClientId,
                ClientSecret,
                out errorCode);

            if (errorCode != InstallerErrorCode.None)
            {
                // Turns the out error code into an exception thrown from the confirmed action.
                throw new Exception($"Failed with error code: {errorCode}");
            }
        });

        if (isSaved)
        {
            ClearInputs();
        }
    }

    private void ClearInputs()
    {
        ClientId = string.Empty;
        ClientSecret = string.Empty;
        // Emptying the fields triggers their CustomRequired validation, so errors are cleared
        // afterwards to leave a blank form with no error messages.
        ClearErrors();
    }
}
