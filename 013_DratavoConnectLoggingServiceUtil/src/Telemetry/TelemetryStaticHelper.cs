using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Instrumentation.EventCounters;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Telemetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net.Security;

namespace Dratavo.Connect.Telemetry;

public static class TelemetryStaticHelper
{
    /// <summary>
    /// Configures an open telemetry exporter to log all the metrics
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="exportIntervalMilliSeconds">The export interval in Milli seconds, synchronous if not provided</param>
    public static MeterProviderBuilder AddLogExporter(this MeterProviderBuilder builder, int exportIntervalMilliSeconds = -1)
    {
        if (builder == null)
            throw new ArgumentNullException(nameof(builder));

        // -1 selects a reader that exports only when flushed or collected on demand; any other
        // value, including 0 or negatives, goes to a periodic reader with that interval in
        // milliseconds.
        return exportIntervalMilliSeconds == -1 ? builder.AddReader(new BaseExportingMetricReader(new TelemetryLogExporter())) : builder.AddReader(new PeriodicExportingMetricReader(new TelemetryLogExporter(), exportIntervalMilliSeconds));
    }

    /// <summary>
    /// Adds telemetry collectors and configurations to the specified service collection using the provided telemetry
    /// settings.
    /// </summary>
    /// <param name="serviceCollection">The service collection to which telemetry services and collectors will be added. Cannot be null.</param>
    /// <param name="telemetrySettings">The settings that determine the configuration and enabled telemetry features, including component name,
    /// collector address, protocol, export interval, and which telemetry types (telemetry, traces) are active. Cannot be null.</param>
    /// <param name="registrationCallback">A callback that registers all metric hubs for the current component, if applicable. Can be null.</param>
    /// <param name="componentId">Unique client/server Id Generate for each instance of service</param>
    /// <param name="metricsHubNames">  Metrics hubs names </param>
    public static void AddTelemetry(this IServiceCollection serviceCollection, TelemetrySettings telemetrySettings, Action<ITelemetryHubRegistrator>? registrationCallback = null, string? componentId =null, string? tenantId = null, params string[] metricsHubNames)
    {
        // Passes null for the trace logger provider, so with WriteTracesToLogs set the trace
        // processor would be built from a null provider.
        AddTelemetry(serviceCollection, telemetrySettings, registrationCallback, null, componentId, tenantId, metricsHubNames);
    }

    /// <summary>
    /// Adds telemetry collectors and configurations to the specified service collection using the provided telemetry
    /// settings.
    /// </summary>
    /// <param name="serviceCollection">The service collection to which telemetry services and collectors will be added. Cannot be null.</param>
    /// <param name="telemetrySettings">The settings that determine the configuration and enabled telemetry features, including component name,
    /// collector address, protocol, export interval, and which telemetry types (telemetry, traces) are active. Cannot be null.</param>
    /// <param name="registrationCallback">A callback that registers all metric hubs for the current component, if applicable. Can be null.</param>
    /// <param name="tracesLoggerProvider">An optional Serilog logger used for writing distributed traces, if provided. Can be null if trace log writing is not required.</param>
    /// <param name="componentId">Unique client/server Id Generate for each instance of service</param>
    /// <param name="metricsHubNames">  Metrics hubs names </param>
    public static void AddTelemetry(this IServiceCollection serviceCollection, TelemetrySettings telemetrySettings, Action<ITelemetryHubRegistrator>? registrationCallback, Func<ILogger?>? tracesLoggerProvider, string? componentId = null, string? tenantId = null, params string[] metricsHubNames)
    {
        Log.Info($"Configuring telemetry; {telemetrySettings}");

        /*
        Configure MetricsHubs before building metrics
        And Initialize in new method when adding request to metrics to log hub
        */
        MetricsStaticService.Configure(telemetrySettings.TelemetryEnabled || telemetrySettings.TracingEnabled, telemetrySettings.LogLevelEnum);

        // Hubs must be registered before the trace sources and meter names are read below, or
        // those lists come out empty or incomplete.
        registrationCallback?.Invoke(MetricsStaticService.Instance);

        var otelBuilder = serviceCollection.AddOpenTelemetry();
        otelBuilder.ConfigureResource(builder => builder.AddService(telemetrySettings.ComponentName, Environment.MachineName, autoGenerateServiceInstanceId: true, serviceInstanceId: componentId).AddAttributes(new Dictionary<string, object>() {
            { "ComponentId" , componentId ?? "N/A" },
            { "TenantId" , tenantId ?? "N/A" },
        }));

        if (telemetrySettings.TracingEnabled)
        {
            // The hub names are copied to an array now, so hubs registered after this call are not
            // picked up as trace sources.
            string[] tracesHubNames = MetricsStaticService.TracesHubNames.ToArray();
            otelBuilder.WithTracing(builder =>
            {
                builder.AddSource(tracesHubNames);
                // When trace log writing is on, the provider must be non-null and must return a
                // logger; the null-forgiving operators do not check this.
                if(telemetrySettings.WriteTracesToLogs)
                    builder.AddProcessor(new TracesLogWriterProcessor(tracesLoggerProvider!.Invoke()!));
            });
        }

        if (telemetrySettings.TelemetryEnabled)
        {
            otelBuilder.WithMetrics(builder =>
            {
                // Only meters known to the static service at this point are exported.
                builder.AddMeter(MetricsStaticService.MetricsHubNames);

                builder.AddEventCountersInstrumentation(c =>
                {
                    // https://github.com/dotnet/aspnetcore/blob/main/src/Hosting/Hosting/src/Internal/HostingEventSource.cs
                    c.AddEventSources("Microsoft.AspNetCore.Hosting");
                    // https://github.com/dotnet/aspnetcore/blob/main/src/SignalR/server/Core/src/Internal/SignalREventSource.cs
                    c.AddEventSources("Microsoft.AspNetCore.Http.Connections");
                    // https://github.com/dotnet/aspnetcore/blob/main/src/Servers/Kestrel/Transport.Sockets/src/Internal/KestrelEventSource.cs
                    c.AddEventSources("Microsoft-AspNetCore-Server-Kestrel");

                    // since .NET 5 - A hidden gem by the way:
                    // https://github.com/dotnet/runtime/blob/main/src/libraries/System.Net.Http/src/System/Net/Http/HttpEventSource.cs
                    c.AddEventSources("System.Net.Http");
                    // https://github.com/dotnet/runtime/blob/main/src/libraries/System.Net.NameResolution/src/System/Net/NameResolutionTelemetry.cs
                    c.AddEventSources("System.Net.NameResolution");
                    // https://github.com/dotnet/runtime/blob/main/src/libraries/System.Net.Sockets/src/System/Net/SocketsTelemetry.cs
                    c.AddEventSources("System.Net.Sockets");
                    // https://github.com/dotnet/runtime/blob/main/src/libraries/System.Net.Security/src/System/Net/NetSecurityTelemetry.cs
                    c.AddEventSources("System.Net.Security");

                    // https://github.com/dotnet/efcore/blob/main/src/EFCore/Diagnostics/DbContextTypeEventSource.cs
                    c.AddEventSources("Microsoft.EntityFrameworkCore");

                    // https://learn.microsoft.com/en-us/sql/connect/ado-net/sqlclient-event-source-events#sqlclienteventsource-event-counters
                    c.AddEventSources("Microsoft.Data.SqlClient.EventSource");
                });
            });
        }

        // One delegate is shared by the trace and metric exporters; the metric reader options are
        // used only on the metrics path.
        Action<OtlpExporterOptions, MetricReaderOptions> configureExporterOptions = (exporterOptions, metricReaderOptions) =>
        {
            exporterOptions.Endpoint = new Uri(telemetrySettings.OtelCollectorAddress);
            // Simple export sends each batch synchronously instead of queuing it in a background
            // batch processor.
            exporterOptions.ExportProcessorType = ExportProcessorType.Simple;
            // Matching ignores case, and any unrecognized value, including "http/protobuf" spelled
            // with a slash, falls back to HttpProtobuf.
            exporterOptions.Protocol = telemetrySettings.OtelExportProtocol.ToLowerInvariant() switch
            {
                "grpc" => OtlpExportProtocol.Grpc,
                "httpprotobuf" => OtlpExportProtocol.HttpProtobuf,
                _ => OtlpExportProtocol.HttpProtobuf,
            };

            // Configure HttpClient with custom certificate validation if using HttpProtobuf protocol
            if (exporterOptions.Protocol == OtlpExportProtocol.HttpProtobuf)
            {
                // The host is captured when the options are applied, so certificate validation is
                // tied to the configured collector host.
                exporterOptions.HttpClientFactory = () => CreateOtelHttpClient(exporterOptions.Endpoint.Host);
            }

            // Seconds are converted to milliseconds, e.g. 15 becomes 15000; very large values
            // overflow int.
            metricReaderOptions.PeriodicExportingMetricReaderOptions.ExportIntervalMilliseconds = telemetrySettings.MetricExportIntervalInSeconds * 1000;
        };

        // With no collector address, no OTLP exporter is added, though meters, sources and event
        // counters are still configured.
        if (!string.IsNullOrEmpty(telemetrySettings.OtelCollectorAddress))
        {
            if (telemetrySettings.TracingEnabled)
            {
                otelBuilder.WithTracing(builder => builder.AddOtlpExporter(exporterOptions => configureExporterOptions(exporterOptions, new MetricReaderOptions())));
            }

            if (telemetrySettings.TelemetryEnabled)
            {
                otelBuilder.WithMetrics(builder => builder.AddOtlpExporter(configureExporterOptions));
            }
        }

    }

    /// <summary>
    /// Create HttpClient with custom certificate validation for OpenTelemetry.
    /// </summary>
    private static HttpClient CreateOtelHttpClient(string remoteAddr)
    {
        // Manual means no client certificate is picked automatically; server certificates go
        // through the shared handler, which honours the root set via SetOtelClientRootCertificate.
        var handler = new HttpClientHandler
        {
            ClientCertificateOptions = ClientCertificateOption.Manual,
            ServerCertificateCustomValidationCallback = HttpCertificateHandler.VerifyCertificateSpecifyRemoteAddressFunc(remoteAddr),
        };

        return new HttpClient(handler);
    }
    /// <summary>
    /// A single handler is shared by every client created here, so a root certificate change
    /// affects clients made afterwards.
    /// </summary>
    private static readonly CertificateHandler HttpCertificateHandler = new("OTEL client");

    /// <summary>
    /// Sets the root CA certificate used to validate the OpenTelemetry collector over HTTP.
    /// </summary>
    /// <param name="cert">The X509 root certificate to trust</param>
    public static void SetOtelClientRootCertificate(X509Certificate2 cert)
    {
        // Clearing before adding leaves exactly one trusted root; repeated calls replace it rather
        // than piling up.
        HttpCertificateHandler.ClearCACertificates();
        HttpCertificateHandler.AddCACertificate(cert);
    }

    private static readonly Common.Logging.ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType!);
}
