/*
 * Builds the admin utility's real dependency graph from ConfigureAdminUtilityDependencies and
 * drives its view models as the UI would: page navigation, the database connection test, backup
 * validation, the watchdog page and the clone banner. BuildServices gives each test its own
 * provider, with optional in-memory settings. Tests that can reach systemctl install FakeSystemctl
 * first, so that the watchdog sees only the units it lists. Database tests use fields that either
 * fail validation or name an unreachable server.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;
using Dratavo.Connect.AdminUtility.Features.PerformanceProfileConfigs;
using Dratavo.Connect.AdminUtility.Features.ProtocolAdapterConfigs;
using Dratavo.Connect.AdminUtility.Features.SimConfigs;
using Dratavo.Connect.AdminUtility.Features.SystemClone;
using Dratavo.Connect.AdminUtility.Features.SystemConfigs;
using Dratavo.Connect.AdminUtility.Features.Watchdog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Tests;

// The watchdog tests change PATH for the fake systemctl, so nothing here runs in parallel.
[CollectionDefinition("systemctl", DisableParallelization = true)]
public class SystemctlCollection;

[Collection("systemctl")]
public class AdminUtilityTests
{
    /// <summary>
    /// A null settings dictionary becomes an empty in-memory configuration, so a test that passes
    /// nothing still gets a valid IConfiguration.
    /// </summary>
    private static ServiceProvider BuildServices(Dictionary<string, string?>? settings = null) =>
        new ServiceCollection()
            .ConfigureAdminUtilityDependencies(new ConfigurationBuilder().AddInMemoryCollection(settings ?? new()).Build())
            .BuildServiceProvider();

    [Fact]
    public void MainWindow_OffersEveryPage_AndEachPageIsBuilt()
    {
        // With no units, any systemctl call made while the pages are built reaches this script
        // instead of the host's systemctl.
        using var fake = new FakeSystemctl();
        using var services = BuildServices();
        var main = services.GetRequiredService<MainWindowViewModel>();
        var factory = services.GetRequiredService<Func<Type, PageViewModelBase>>();

        Type[] pages =
        [
            typeof(WatchdogPageViewModel), typeof(DatabaseConfigsPageViewModel), typeof(SystemConfigsPageViewModel),
            typeof(ProtocolAdapterConfigsPageViewModel), typeof(SimConfigsPageViewModel),
            typeof(PerformanceProfilePageViewModel), typeof(SystemClonePageViewModel),
        ];
        // Each navigation item carries a page type, not an instance, which is why the offered
        // types can be passed to the factory.
        var offered = main.NavItems.Select(x => x.PageViewModel).ToList();
        Assert.All(pages, p => Assert.Contains(p, offered));
        // Every offered type must resolve through the factory to an instance of that type, and an
        // unknown type must throw.
        Assert.All(offered, p => Assert.IsAssignableFrom(p!, factory(p!)));
        Assert.Throws<InvalidOperationException>(() => factory(typeof(string)));
    }

    [Fact]
    public async Task DatabaseTest_AgainstUnreachableServer_ShowsTheServiceError()
    {
        using var services = BuildServices();
        var vm = services.GetRequiredService<DatabaseConnectionViewModel>();
        // The comma gives SQL Server port 1 on the loopback address, so the connection is expected
        // to fail.
        vm.Server = "127.0.0.1,1";
        vm.SqlUsername = "sa";
        vm.SqlPassword = "secret";

        await vm.TestConnectionCommand.ExecuteAsync(null);

        // The failed test must put the service result's own message on screen, not a generic text.
        Assert.False(vm.TestSuccess);
        // The service's own text (DBSQL_SQLException), with the SqlClient error filled in.
        Assert.Equal(vm.TestResult!.Message, vm.TestMessage);
        Assert.StartsWith("Error occurred during connecting to the database server. ", vm.TestMessage);
    }

    [Fact]
    public async Task DatabaseTest_WithMissingFields_StopsAtValidation()
    {
        using var services = BuildServices();
        var vm = services.GetRequiredService<DatabaseConnectionViewModel>();

        await vm.TestConnectionCommand.ExecuteAsync(null);

        Assert.True(vm.HasErrors);
        // A null TestResult shows that validation stopped the command before any connection was
        // tried.
        Assert.Null(vm.TestResult);
        // Integrated security lifts the user name and password requirement.
        vm.IsIntegratedSecurity = true;
        // Server is still required under integrated security, so it is set before revalidating.
        vm.Server = "db";
        vm.ValidateAllProperties();
        Assert.False(vm.HasErrors);
    }

    [Fact]
    public async Task CreateBackup_WithMissingFields_StopsAtValidation()
    {
        using var services = BuildServices();
        var vm = services.GetRequiredService<CreateNewBackupViewModel>();
        var configs = services.GetRequiredService<InstallerConfigsProvider>().Configs;
        // SetupMethod is captured before the command so a write to the shared installer configs
        // would show as a change.
        var mode = configs.SetupMethod;

        await vm.CreateBackupCommand.ExecuteAsync(null);

        // Neither the folder nor the database login is given, so nothing reaches the installer configs.
        Assert.True(vm.HasErrors);
        // The embedded database login reports its own errors as well as the backup form.
        Assert.True(vm.DatabaseConnectionViewModel.HasErrors);
        Assert.Equal(mode, configs.SetupMethod);
    }

    [Fact]
    public async Task WatchdogPage_ListsServicesParsedFromSystemctl()
    {
        // Each tuple becomes a unit in the fake systemctl output: name, description, ActiveState
        // and executable path.
        using var fake = new FakeSystemctl(
            ("SOTICONNECTMS", "Connect Management Service", "active", "/opt/connect/ms/Ms"),
            ("SOTICONNECTLS", "Connect Logging Service", "inactive", "/opt/connect/ls/Ls"),
            ("SOTICONNECTSIMMQTT", "MQTT Simulator", "failed", "/opt/connect/sim/Sim"));
        // SOTICONNECTFSS is configured but absent from systemctl, and the optional pattern
        // SOTICONNECTSIM% matches SOTICONNECTSIMMQTT.
        using var services = BuildServices(new()
        {
            ["AppSettings:WatchdogSettings:Services:0"] = "SOTICONNECTMS",
            ["AppSettings:WatchdogSettings:Services:1"] = "SOTICONNECTLS",
            ["AppSettings:WatchdogSettings:Services:2"] = "SOTICONNECTFSS",
            ["AppSettings:WatchdogSettings:OptionalServices:0"] = "SOTICONNECTSIM%",
        });
        var page = services.GetRequiredService<WatchdogPageViewModel>();

        await page.OnActivateAsync();
        await page.OnDeactivateAsync();

        // Sorted keys: the configured service missing from systemctl is left out, and the optional
        // match is included.
        Assert.Equal(["SOTICONNECTLS", "SOTICONNECTMS", "SOTICONNECTSIMMQTT"], page.Services!.Keys.Order());
        // ActiveState "active" maps to Running and "inactive" to Stopped.
        Assert.Equal(("Connect Management Service", WatchdogItemState.Running),
            (page.Services["SOTICONNECTMS"].DisplayName, page.Services["SOTICONNECTMS"].State));
        Assert.Equal(WatchdogItemState.Stopped, page.Services["SOTICONNECTLS"].State);
        Assert.True(page.Services["SOTICONNECTSIMMQTT"].IsOptional);
        // PathName comes from the path= field that the fake prints for the unit's command line.
        Assert.Equal("/opt/connect/ms/Ms",
            services.GetRequiredService<IWatchdogService>().GetServiceDescriptions(["SOTICONNECTMS"])["SOTICONNECTMS"].PathName);
    }

    [Theory]
    [InlineData("Running", WatchdogItemState.Running)]
    [InlineData("Stopped", WatchdogItemState.Stopped)]
    [InlineData("StartPending", WatchdogItemState.Changing)]
    [InlineData("N/A", WatchdogItemState.NotApplicable)]
    public void WatchdogItem_StateFollowsStatusText(string status, WatchdogItemState expected) =>
        Assert.Equal(expected, new WatchdogItemViewModel("S", "S", status).State);

    [Fact]
    public void CloneBanner_FromBackupSuccessToError_NotifiesSuccess()
    {
        var banner = new CloneCompleteBannerViewModel();
        banner.BackupSuccess("/var/backups/connect.zip", [1, 2, 3]);
        var changed = new List<string?>();
        // The handler is attached after BackupSuccess, so only notifications raised by Error are
        // recorded.
        banner.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        banner.Error("disk full");

        Assert.False(banner.Success);
        // Going from success to error must raise PropertyChanged for Success.
        Assert.Contains(nameof(CloneCompleteBannerViewModel.Success), changed);
    }
}
