/*
 * Starts the Avalonia app by loading its XAML markup. Once the framework is ready, it builds a
 * dependency-injection container from the supplied configuration and opens the main window, whose
 * view model comes from that container. Static helpers look up localized resource strings and fall
 * back to the key itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Dratavo.Connect.AdminUtility.Resources;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Logging;
using System.Reflection;

namespace Dratavo.Connect.AdminUtility;

public class App : Application
{
    /// <summary>
    /// Set only under a classic desktop lifetime, so it stays null under any other lifetime.
    /// </summary>
    public static Window MainWindow;
    private readonly IConfigurationRoot _configuration;
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public App(IConfigurationRoot configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// A missing key becomes the format string itself, so its placeholders are still filled from
    /// args.
    /// </summary>
    public static string Translation(string key, params object[] args) => string.Format(Dratavo.Connect.AdminUtility.Resources.Resources.ResourceManager.GetString(key) ?? key, args);
    public static string Translation(string key) => Dratavo.Connect.AdminUtility.Resources.Resources.ResourceManager.GetString(key) ?? key;

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        var services = new ServiceCollection();
        services.ConfigureAdminUtilityDependencies(_configuration);
        var serviceProvider = services.BuildServiceProvider();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow
            {
                DataContext = serviceProvider.GetRequiredService<MainWindowViewModel>(),
            };

            MainWindow = desktop.MainWindow;

            // The provider lives for the whole session and is disposed only here, after the exit
            // code is logged.
            desktop.Exit += (_, args) =>
            {
                Log.Information("Application is exiting with code {ExitCode}...", args.ApplicationExitCode);
                serviceProvider.Dispose();
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
