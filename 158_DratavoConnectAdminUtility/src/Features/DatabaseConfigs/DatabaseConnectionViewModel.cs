/*
 * Backs a form for entering database connection settings: a server, and either SQL credentials or
 * integrated security. Validation attributes on the bound fields run before either test command
 * does anything, and a validation error stops the command. The SQL test stores its result in
 * TestResult, TestSuccess and TestMessage, and those values drive the info bar's severity and
 * title. The Windows authentication test opens a separate dialog for the entered server instead of
 * testing here.
 */
using Avalonia;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using MsBox.Avalonia.Dto;
using Serilog;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.AdminUtility.Resources;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;

namespace Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;

public partial class DatabaseConnectionViewModel : ViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType ?? typeof(DatabaseConnectionViewModel));

    public string WinUsername { get; }

    [CustomRequired]
    [ObservableProperty]
    [NotifyDataErrorInfo]
    private string _server;

    /// <summary>
    /// The username and password carry RequiredIf rules keyed to IsIntegratedSecurity, so their
    /// validation depends on that flag's value.
    /// </summary>
    [ObservableProperty]
    [RequiredIf(nameof(IsIntegratedSecurity), false)]
    [NotifyDataErrorInfo]
    private string _sqlUsername;

    [ObservableProperty]
    [RequiredIf(nameof(IsIntegratedSecurity), false)]
    [NotifyDataErrorInfo]
    private string _sqlPassword;

    [ObservableProperty] private bool _isIntegratedSecurity;

    /// <summary>
    /// Changing this also raises change notifications for InfoBarSeverity and TestTitle, which are
    /// computed from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(InfoBarSeverity))]
    [NotifyPropertyChangedFor(nameof(TestTitle))]
    private bool _testSuccess;

    [ObservableProperty] private string? _testMessage;

    [ObservableProperty] private bool _allowTestConnection = true;

    public FAInfoBarSeverity InfoBarSeverity =>
        TestSuccess ? FAInfoBarSeverity.Success : FAInfoBarSeverity.Error;

    public string TestTitle =>
        TestSuccess ? App.Translation("Db_TestTitleSuccess") : App.Translation("Db_TestTitleFailed");
    public SqlTestResult? TestResult;

    private IConnectionStringService ConnectionStringService { get; }
    private DialogService DialogService { get; }

    public DatabaseConnectionViewModel(ICurrentIdentityService currentIdentityService,
        IConnectionStringService connectionStringService, DialogService dialogService)
    {
        ConnectionStringService = connectionStringService;
        DialogService = dialogService;
        WinUsername = currentIdentityService.GetUserName();
    }

    public DatabaseConnectionViewModel()
    {
        WinUsername = "User";
        IsIntegratedSecurity = false;
    }

    /// <summary>
    /// Clears any earlier test message when the authentication mode switches, so it does not stay
    /// on screen under the other mode.
    /// </summary>
    partial void OnIsIntegratedSecurityChanged(bool value)
    {
        TestMessage = null;
    }

    /// <summary>
    /// With concurrent executions disallowed, the command cannot start again while a test is still
    /// awaiting.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task TestConnectionAsync()
    {
        ValidateAllProperties();
        if (HasErrors)
            return;

        SetBusy();
        TestMessage = null;
        // The resource lookup is passed as the translate delegate, so the service can build
        // localized messages.
        var result = await ConnectionStringService.TestBasicConnectionAsync(Server, IsIntegratedSecurity, SqlUsername, SqlPassword, requiresSqlServerLocally: false,
            translate: Resources.Resources.ResourceManager.GetString);
        TestResult = result;
        TestSuccess = result.Status == SqlTestStatus.SUCCESS;
        // A successful test shows a fixed translated text, while a failed one shows the message
        // the service returned.
        TestMessage = result.Status == SqlTestStatus.SUCCESS
            ? App.Translation("Common_ConnectSuccess")
            : result.Message;
        SetBusy(false);
    }

    [RelayCommand]
    private async Task ShowWinAuthTestDialogAsync()
    {
        ValidateAllProperties();
        if (HasErrors)
            return;

        // Clears the inline result so it is not left showing while the dialog runs its own test.
        TestMessage = null;

        await DialogService.ShowContentDialogAsync(
            WinAuthTestViewModel.DialogTitle,
            new WinAuthTestViewModel(Server));
    }
}
