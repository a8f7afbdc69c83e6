/*
 * Backs a database connection form by holding the server, authentication mode and SQL credentials,
 * checking them with validation attributes, and running connection tests. TestConnectionAsync
 * validates every property, marks the view busy, asks the connection string service to test the
 * server, and turns the result into TestSuccess and TestMessage. Those two values drive the info
 * bar's severity and title. The Windows authentication test opens a dialog for the server instead.
 * Changing the authentication mode clears any earlier message.
 */
using System.Reflection;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.AdminUtility.Resources;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.AdminUtility.Validators;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common.Services;
using ILogger = Serilog.ILogger;

namespace Dratavo.IoT.AdminUtility.Features.DatabaseConfigs
{
    public partial class DatabaseConnectionViewModel : ViewModelBase
    {
        #region fields

        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType!);

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [CustomRequired]
        private string _server;

        /// <summary>
        /// Username and password are required only while IsIntegratedSecurity is false, so
        /// switching to integrated security lifts these checks.
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [RequiredIf(nameof(IsIntegratedSecurity), false)]
        private string _sqlUsername;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [RequiredIf(nameof(IsIntegratedSecurity), false)]
        private string _sqlPassword;

        /// <summary>
        /// InfoBarSeverity and TestTitle are computed from this flag, so each change also raises
        /// change notices for both.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(InfoBarSeverity))]
        [NotifyPropertyChangedFor(nameof(TestTitle))]
        private bool _testSuccess;

        [ObservableProperty]
        private bool _isIntegratedSecurity;

        [ObservableProperty]
        private bool _allowTestConnection = true;

        [ObservableProperty]
        private string _testMessage;

        /// <summary>
        /// Holds the raw result of the last SQL test, and is not observable.
        /// </summary>
        public SqlTestResult TestResult;

        #endregion

        #region properties

        public string WinUsername { get; }

        public InfoBarSeverity InfoBarSeverity => TestSuccess ? InfoBarSeverity.Success : InfoBarSeverity.Error;

        public string TestTitle => TestSuccess ? App.Translation("Db_TestTitleSuccess") : App.Translation("Db_TestTitleFailed");

        private IConnectionStringService ConnectionStringService { get; }

        private DialogService DialogService { get; }

        #endregion

        #region constructors

        public DatabaseConnectionViewModel(ICurrentIdentityService currentIdentityService, IConnectionStringService connectionStringService, DialogService dialogService)
        {
            ConnectionStringService = connectionStringService;
            DialogService = dialogService;
            WinUsername = currentIdentityService.GetUserName();
        }

        /// <summary>
        /// For UI display purpose.
        /// </summary>
        public DatabaseConnectionViewModel()
        {
            WinUsername = "User";
            IsIntegratedSecurity = false;
        }

        #endregion

        #region commands

        /// <summary>
        /// A second run is blocked while one is in progress, and validation errors stop the test
        /// before anything is marked busy.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task TestConnectionAsync()
        {
            ValidateAllProperties();
            if (HasErrors)
            {
                return;
            }

            SetBusy(true);
            TestMessage = null;

            // The resource manager's GetString is passed as the lookup delegate for localized
            // text.
            var resultInfo = await ConnectionStringService.TestBasicConnectionAsync(
                Server,
                IsIntegratedSecurity,
                SqlUsername,
                SqlPassword,
                false,
                Resources.Resources.ResourceManager.GetString);
            TestResult = resultInfo;

            // A Success status gives TestSuccess true with the localized success text. Any other
            // status shows the message that the service returned.
            TestSuccess = TestResult.Status == SqlTestStatus.Success;
            TestMessage = TestResult.Status == SqlTestStatus.Success
                ? App.Translation("Common_ConnectSuccess")
                : TestResult.Message;

            SetBusy(false);
        }

        [RelayCommand]
        private async Task ShowWinAuthTestDialogAsync()
        {
            ValidateAllProperties();
            if (HasErrors)
            {
                return;
            }

            TestMessage = null;
            // Only the server is passed on, because the dialog tests with the current Windows
            // identity rather than the SQL credentials.
            await DialogService.ShowContentDialogAsync(WinAuthTestViewModel.DialogTitle, new WinAuthTestViewModel(Server));
        }

        #endregion

        #region helpers

        partial void OnIsIntegratedSecurityChanged(bool value)
        {
            // User may have switched authentication mode from "SQL auth" to "Integrated auth" and thus need changing error message.
            TestMessage = null;
        }

        #endregion
    }
}
