/*
 * Entry point of the desktop admin utility: it loads appsettings.json, builds the Serilog logger
 * from it, logs the arguments, optionally blocks until a debugger attaches, reads build metadata,
 * then runs the Avalonia app. The static Configuration is handed to App through BuildAvaloniaApp,
 * so it must be built before the app starts.
 */
using Avalonia;
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls.ApplicationLifetimes;
using Dratavo.Connect.Common.Logging;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Settings.Configuration;
using Dratavo.Connect.Installer.Common;

namespace Dratavo.Connect.AdminUtility;

sealed class Program
{
    private static readonly Serilog.ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
    private static IConfigurationRoot Configuration;

    public static BuildInfo BuildInfo { get; private set; } = new();
        
    [STAThread]
    public static void Main(string[] args)
    {
        // AddJsonFile without the optional flag throws if appsettings.json is absent; this runs
        // before logging is set up and outside the try block.
        Configuration = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json")
            .Build();

        ConfigureLogging();

        Log.Information("--------- Admin Utility Launched");
        Log.Information("{ArgCount} Args passed in: {Args}", args.Length, string.Join(" ", args));
            
        // Only an argument exactly equal to "--debugger" triggers the wait, so matching is
        // case-sensitive.
        if (args.Any(x => x == "--debugger"))
        {
            WaitForDebugger();
        }

        try
        {
            ReadBuildInfo();
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        catch (Exception e)
        {
            Log.Error(e, "Unhandled exception");
            // Rethrown after logging so the process still fails with the original exception.
            throw;
        }
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure(() => new App(Configuration))
            .UsePlatformDetect()
            .LogToTrace();

    private static void ReadBuildInfo()
    {
        var buildInfoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BuildInfo.txt");
        // Without the file, the instance from the property initializer is kept and only its
        // version fields are filled, giving version 1.0.0 with build 0.
        if (File.Exists(buildInfoPath))
        {
            BuildInfo = BuildInfo.Parse(File.ReadAllText(buildInfoPath));
        }
        else
        {
            BuildInfo.VersionNumber = "1.0.0";
            BuildInfo.BuildNumber = "0";
        }

        Log.Information("Build Info: {Message}", BuildInfo.RawString);
    }

    private static void ConfigureLogging()
    {
        Serilog.Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(Configuration)
            .CreateLogger();    
    }

    private static void WaitForDebugger()
    {
        Log.Information("Waiting for debugger to attach...");
        // Polls once per second with no timeout, so startup stalls until a debugger attaches.
        while (!System.Diagnostics.Debugger.IsAttached)
        {
            System.Threading.Thread.Sleep(1000);
        }
    }
}
