using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NSwag.AspNetCore;
using Quartz.Spi;
using Serilog;
using Dratavo.Connect.Common.ApiRateLimit;
using Dratavo.Connect.Common.Archival;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.JobSchedule;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.SystemSynchronizedProcesses;
using Dratavo.Connect.LoggingService.Api.Jobs;
using Dratavo.Connect.LoggingService.Api.Middleware;
using Dratavo.Connect.LoggingService.Api.Options;
using Dratavo.Connect.LoggingService.Api.Services;
using Dratavo.Connect.LoggingService.Client.Network;
using Dratavo.Connect.LoggingService.Database;
using Dratavo.Connect.LoggingService.Serialization;
using Dratavo.Connect.LoggingService.Serialization.Binary;
using Dratavo.Connect.LoggingService.Syslog;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.LoggingService.Api.Tests;

/// <summary>
/// The logging service web application as Program.StartAsync builds it (same services, Kestrel
/// HTTPS with the certificate storage's selector, same middleware and controllers), on 127.0.0.1
/// with a free port and TestLogDatabase in place of SQL Server.
/// </summary>
internal sealed class LoggingServiceHost : IAsyncDisposable
{
    private LoggingServiceHost(WebApplication app, TestLogDatabase database, string baseUrl)
    {
        App = app;
        Database = database;
        BaseUrl = baseUrl;
        Client = new HttpLoggingServiceApiClient(baseUrl);
        Client.SetRootCertificate(TestCertificates.Root);
        Http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true }) { BaseAddress = new Uri(baseUrl) };
    }

    public WebApplication App { get; }
    public TestLogDatabase Database { get; }
    public string BaseUrl { get; }
    /// <summary>The Connect components' own client of the logging service.</summary>
    public HttpLoggingServiceApiClient Client { get; }
    public HttpClient Http { get; }

    public static async Task<LoggingServiceHost> StartAsync(TestLogDatabase database = null)
    {
        database ??= new TestLogDatabase();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["AppSettings:componentId"] = "ls-test",
            ["AppSettings:hostaddress"] = "127.0.0.1",
            ["AppSettings:dbServerName"] = "127.0.0.1",
            ["AppSettings:ApiRateLimit:LimitersChains:Common:Limiters:0:TypeId"] = "NoRestrictions",
        }).Build();
        var connectionString = "Data Source=127.0.0.1,1;Initial Catalog=DratavoConnectLoggingService;User ID=sa;Password=pw;Connect Timeout=1;Encrypt=False";

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Configuration.AddConfiguration(configuration);
        builder.WebHost.UseUrls("https://127.0.0.1:0");

        var certificateStorage = new CertificateInMemoryStorage();
        LsConnectionStringDataProtector.GetDataProtector("127.0.0.1", "DratavoConnectLoggingService", "sa", "pw", false);
        certificateStorage.UpdateHttpServerCertificate(TestCertificates.IssueServer());
        builder.WebHost.UseKestrel(serverOptions =>
        {
            serverOptions.Limits.MaxRequestBodySize = 2147483648L;
            serverOptions.ConfigureHttpsDefaults(opt =>
            {
                opt.ServerCertificateSelector = certificateStorage.Select;
                opt.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
            });
        });
        builder.Logging.ClearProviders();

        builder.Services.Configure<LoggingServiceOptions>(builder.Configuration.GetSection("AppSettings"));
        builder.Services.AddSingleton<IDataProtector>(new NgAESDataProtector("decrypt configs", new byte[32]));
        builder.Services.AddSingleton(certificateStorage);
        builder.Services.AddSingleton<ILogWrapper>(Serilog.Log.Logger.Wrap());
        builder.Services.AddSingleton<IArchivalUtilities, ArchivalUtilities>();
        builder.Services.AddSingleton<IUploadLogProcessor, UploadLogProcessor>();
        builder.Services.AddSingleton<ITelemetryService>(MetricsStaticService.Instance);
        builder.Services.AddSingleton<ILogDatabaseService>(database);
        builder.Services.AddSingleton<ILogLevelsService>(new LogLevelsService(database));
        var syslogConfigService = new SyslogConfigService(database);
        var syslogClientFactory = new SyslogClientFactory();
        builder.Services.AddSingleton<ISyslogConfigService>(syslogConfigService);
        builder.Services.AddSingleton<ISyslogClientFactory>(syslogClientFactory);
        builder.Services.AddSingleton<ISyslogClientService>(new SyslogClientService(syslogConfigService, syslogClientFactory, MetricsStaticService.Instance));
        builder.Services.AddScoped<IFileCompressor, DeflateFileCompressor>();
        builder.Services.AddScoped<ILogFileStreamSerializer, MessagePackLogFileSerializer>();
        builder.Services.AddScoped<ICertificateStreamUtilities, CertificateStreamUtilities>();
        builder.Services.AddTransient<DatabaseMaintenanceJob>();
        builder.Services.AddTransient<SyncHttpCertificateJob>();
        builder.Services.AddSingleton<IJobFactory, JobFactory>();
        builder.Services.AddSingleton<ISystemJobSchedulerService, SystemJobSchedulerService>();
        builder.Services.AddScoped<ISynchronizedProcessesService, SynchronizedProcessesService>();
        var synchronizedProcessService = new SynchronizedProcessesDatabaseService(connectionString);
        builder.Services.AddScoped<ISynchronizedProcessesDatabaseService>(x => synchronizedProcessService);
        builder.Services.AddScoped<ISettingsService, SettingsService>();
        builder.Services.AddControllers()
            .AddApplicationPart(typeof(Api.Controllers.LogController).Assembly)
            .AddJsonOptions(options => JsonSerializerUtilities.UpdateOptionsWithDefaults(options.JsonSerializerOptions));
        builder.Services.AddSwaggerDocument();
        builder.Services.Configure<FormOptions>(x => x.MultipartBodyLengthLimit = 2147483648L);
        builder.Services.ConfigureConnectForwardedHeader(configuration);
        builder.Services.ConfigureConnectRateLimiters(configuration, ApiRateLimitHelper.ExistingRateLimitationPolicies);

        var app = builder.Build();
        app.UseConnectForwardedHeader(configuration);
        app.UseRewriter(new RewriteOptions().Add(new SupportLeadingDoubleSlash()));
        app.UseRouting();
        app.UseMiddleware<LoggerMiddleware>();
        app.UseConnectExceptionHandler();
        app.UseConnectRateLimiters(configuration);
        app.UseOpenApi();
        app.UseSwaggerUi();
        app.UseEndpoints(endpoints => endpoints.MapControllers());
        await app.StartAsync();

        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new LoggingServiceHost(app, database, address.TrimEnd('/') + "/");
    }

    public async ValueTask DisposeAsync()
    {
        Http.Dispose();
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
