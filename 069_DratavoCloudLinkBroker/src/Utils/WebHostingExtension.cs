/*
 * Host-builder helpers. They bind the Aws configuration keys into CloudParameterStoreConfiguration
 * options, register the decryption singletons, and configure Kestrel after decrypting an HTTPS
 * certificate password found in configuration.
 */
using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.NetCore.Web.Extended;

namespace Dratavo.CloudLink.Broker.Utils
{
    public static class WebHostingExtension
    {
        public static void AddCloudConfiguration(this IServiceCollection services, WebHostBuilderContext webHostBuilder)
        {

            // The delegate runs when the options are first resolved. A missing Aws:AwsProfile
            // becomes false, and a value other than true or false throws FormatException at that
            // point.
            services.Configure<CloudParameterStoreConfiguration>(param =>
            {
                param.AwsProfile = Convert.ToBoolean(webHostBuilder.Configuration["Aws:AwsProfile"]);
                param.ClientSecret = Convert.ToString(webHostBuilder.Configuration["Aws:ClientSecret"]);
                param.ClientId = Convert.ToString(webHostBuilder.Configuration["Aws:ClientId"]);
                param.Region = Convert.ToString(webHostBuilder.Configuration["Aws:Region"]);
                param.Name = Convert.ToString(webHostBuilder.Configuration["Aws:Name"]);
            });
            services.AddSingleton<DecryptionExtension>();
            services.AddSingleton<Dratavo.CloudLink.Broker.Abstractions.ConfigurationExtensions>();
        }

        public static IWebHostBuilder ConfigureKestrelServer(this IWebHostBuilder builder)
        {
            builder.UseKestrel((context, options) =>
                {
                    // KestrelConfigurationKey names the section Kestrel binds to and defaults to
                    // Kestrel. The password check below, however, always uses the fixed Kestrel
                    // path.
                    var configurationSection = context.Configuration.GetSection("KestrelConfigurationKey").Value ?? "Kestrel";

                    if (!string.IsNullOrEmpty(context.Configuration["Kestrel:Endpoints:https:Certificate:Password"]))
                    {
                        var stringEnvelope = new CloudParameterStoreConfiguration
                        {
                            AwsProfile = Convert.ToBoolean(context.Configuration["Aws:AwsProfile"]),
                            ClientSecret = Convert.ToString(context.Configuration["Aws:ClientSecret"]),
                            ClientId = Convert.ToString(context.Configuration["Aws:ClientId"]),
                            Region = Convert.ToString(context.Configuration["Aws:Region"]),
                            Name = Convert.ToString(context.Configuration["Aws:Name"])
                        };
                        // The decrypted password replaces the encrypted one in the in-memory
                        // configuration before the section is bound, so Kestrel's certificate
                        // loading sees plain text. The cloud settings are rebuilt here from the
                        // same Aws keys instead of being taken from options.
                        context.Configuration["Kestrel:Endpoints:https:Certificate:Password"] = context.Configuration["Kestrel:Endpoints:https:Certificate:Password"]
                            .DecryptText(stringEnvelope);
                    }
                    options.Configure(context.Configuration.GetSection(configurationSection));
                })
                .SetupSerilog("CloudLinkBroker", "DRATAVO");

            return builder;
        }
    }
}
