/*
 * Registers a health check and maps an endpoint whose JSON response adds the application's file
 * version to each check's data. The check name and endpoint path both come from the
 * HealthCheckConfiguration section, which is read once for services and again for endpoints.
 * WriteResponse caches the version in a static memory cache, so the assembly attribute is normally
 * read only once. It then builds the JSON in memory and writes it as one string.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.NetCore.Web;

namespace Dratavo.CloudLink.Broker.HealthCheck
{
    internal static class HealthCheckStartup
    {
        /// <summary>
        /// With SizeLimit 1024 and the entry Size of 1024 set below, the cache holds exactly this
        /// one entry.
        /// </summary>
        private static MemoryCache memoryCache = new MemoryCache(Options.Create(new MemoryCacheOptions() { SizeLimit = 1024 }));
        private const string CacheKey = "BrokerVersion";

        public static IPluggableService Create()
        {
            return new PluggableServiceBuilder()
            .WithServices((context, services) =>
            {
                var configuration = context.Configuration.GetSection(nameof(HealthCheckConfiguration)).Get<HealthCheckConfiguration>();
                services.AddHealthChecks()
                    .AddCheck<ServiceHealthCheck>(configuration.Name);
            }).WithEndpoints((context, endpoints) =>
            {
                var configuration = context.Configuration.GetSection(nameof(HealthCheckConfiguration)).Get<HealthCheckConfiguration>();
                endpoints.MapHealthChecks(configuration.Endpoint, new HealthCheckOptions() { ResponseWriter = WriteResponse });
            })
            .Build();
        }

        private static Task WriteResponse(Microsoft.AspNetCore.Http.HttpContext context, HealthReport healthReport)
        {
            context.Response.ContentType = "application/json; charset=utf-8";

            var options = new JsonWriterOptions { Indented = true };
            var version = memoryCache.Get<string>(CacheKey);
            // Concurrent first requests may each read the attribute, but they store the same
            // value, so whichever write lands last leaves the same result.
            if (string.IsNullOrEmpty(version))
            {
                version = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
                // Setting AbsoluteExpiration to DateTimeOffset.MaxValue keeps the entry from
                // expiring by time.
                memoryCache.Set(CacheKey, version, new MemoryCacheEntryOptions()
                {
                    AbsoluteExpiration = DateTimeOffset.MaxValue,
                    Size = 1024
                });
            }
            using var memoryStream = new MemoryStream();
            // The inner using disposes the writer before ToArray reads the stream below, which
            // flushes its buffered output; reading earlier could miss data.
            using (var jsonWriter = new Utf8JsonWriter(memoryStream, options))
            {
                jsonWriter.WriteStartObject();
                jsonWriter.WriteString("status", healthReport.Status.ToString());
                jsonWriter.WriteStartObject("results");

                // Output shape: {"status":..., "results":{"<check name>":{"status":...,
                // "description":..., "data":{"Build Number":..., ...}}}}.
                foreach (var healthReportEntry in healthReport.Entries)
                {
                    jsonWriter.WriteStartObject(healthReportEntry.Key);
                    jsonWriter.WriteString("status", healthReportEntry.Value.Status.ToString());
                    jsonWriter.WriteString("description", healthReportEntry.Value.Description);
                    jsonWriter.WriteStartObject("data");

                    jsonWriter.WritePropertyName("Build Number");
                    // The build number is written before the check's own data, so a data key named
                    // "Build Number" would repeat the property.
                    JsonSerializer.Serialize(jsonWriter, version, version.GetType() ?? typeof(object));

                    foreach (var item in healthReportEntry.Value.Data)
                    {
                        jsonWriter.WritePropertyName(item.Key);

                        // Null values fall back to the object type and are serialized as JSON
                        // null.
                        JsonSerializer.Serialize(jsonWriter, item.Value, item.Value?.GetType() ?? typeof(object));
                    }

                    jsonWriter.WriteEndObject();
                    jsonWriter.WriteEndObject();
                }

                jsonWriter.WriteEndObject();
                jsonWriter.WriteEndObject();
            }

            return context.Response.WriteAsync(Encoding.UTF8.GetString(memoryStream.ToArray()));
        }
    }
}
