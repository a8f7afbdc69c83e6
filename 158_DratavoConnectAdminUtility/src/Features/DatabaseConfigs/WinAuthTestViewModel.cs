/*
 * Tests a SQL connection to the master database on a given server, either with UseLocalSystem set
 * or with an entered username and password. The test command validates the inputs, builds a
 * connection string, runs the test off the UI thread and stores the outcome in TestSuccess and
 * TestMessage. TestSuccess drives the info bar severity and title.
 */
using System.Diagnostics.CodeAnalysis;
using FluentAvalonia.UI.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common;
using Dratavo.Connect.Installer;

namespace Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;

public partial class WinAuthTestViewModel : ViewModelBase
{
    public static readonly string DialogTitle = App.Translation("WinAuthTest_Title");

    [ObservableProperty]
    private string _server;
    [ObservableProperty]
    private bool _useLocalSystem = true;
    /// <summary>
    /// Setting this also raises change notifications for InfoBarSeverity and TestTitle, which are
    /// computed from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(InfoBarSeverity))]
    [NotifyPropertyChangedFor(nameof(TestTitle))]
    private bool _testSuccess = false;
    [ObservableProperty]
    private string? _testMessage;

    public FAInfoBarSeverity InfoBarSeverity => TestSuccess ? FAInfoBarSeverity.Success : FAInfoBarSeverity.Error;
    public string TestTitle => TestSuccess ? App.Translation("Db_TestTitleSuccess") : App.Translation("Db_TestTitleFailed");

    /// <summary>
    /// Username and password are required only when UseLocalSystem is false.
    /// </summary>
    [RequiredIf(nameof(UseLocalSystem), false)]
    [ObservableProperty] private string _username;
    [RequiredIf(nameof(UseLocalSystem), false)]
    [ObservableProperty] private string _password;

    public WinAuthTestViewModel(string server)
    {
        Server = server;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task TestAsync()
    {
        ValidateAllProperties();
        // Returns before any connection attempt, leaving the previous result on screen.
        if (HasErrors)
        {
            return;
        }

        TestMessage = null;
        var (cs, _) = SQLHelper.BuildSQLConnectionStringLegacy(true, Server, "master", null, null, null);
        // Runs the synchronous test on a thread-pool thread so the UI stays responsive, and
        // AllowConcurrentExecutions = false keeps the command from starting a second run before
        // this one finishes.
        var (success, error) = await Task.Run(() => SQLWinAuthTest.Test(cs, UseLocalSystem, Username, Password));
        TestSuccess = success;
        // On failure the error text returned by the test is shown as is.
        TestMessage = success ? App.Translation("Common_ConnectSuccess") : error;
    }

    partial void OnUseLocalSystemChanged(bool value)
    {
        // Clear error message since it's not relevant anymore.
        TestMessage = null;
    }
}
