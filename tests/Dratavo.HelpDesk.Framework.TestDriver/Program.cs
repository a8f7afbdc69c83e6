using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using Dratavo.HelpDesk.Framework.Caching;
using Dratavo.HelpDesk.Framework.Configuration;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Client.MobiControl;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.Messaging.Configuration;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Framework.TestDriver
{
    /// <summary>
    ///   publish CONFIG CLIENTID SECRET NAME TEXT   publishes {"Text": TEXT} with the "messaging" section of CONFIG, prints the ResponseStatus as a number
    ///   mc BASEURI CLIENTID SECRET USER PASSWORD DEVICE   gets a token from the device-management server, then the device
    ///   config   reads and writes a MailConfig through DefaultConfigurationProvider over an in-memory settings store
    ///   cache    reads a QuotaConfig through CachingConfigurationProvider after the store changed behind it, then deletes it
    ///   cachelock   reads a cache whose first load fails, then reads it again from another thread
    /// Prints the outcome on the last line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                if (args[0] == "config")
                {
                    var store = new MemorySettings();
                    var key = new RsaKey("Dratavo.HelpDesk.Tests");
                    int defaultPort = new DefaultConfigurationProvider(store, key, 5, null).ReadConfiguration<MailConfig>().Port;
                    new DefaultConfigurationProvider(store, key, null, null).UpdateConfiguration(new MailConfig { Host = "mail.example", Port = 25, Password = "s3cret" });
                    new DefaultConfigurationProvider(store, key, 5, null).UpdateConfiguration(new MailConfig { Host = "group5.example", Port = 25, Password = "s3cret" });
                    var group5 = new DefaultConfigurationProvider(store, key, 5, null).ReadConfiguration<MailConfig>();
                    var group7 = new DefaultConfigurationProvider(store, key, 7, null).ReadConfiguration<MailConfig>();
                    store.TryGetValue("Mail.password", null, null, out var storedPassword);
                    Console.WriteLine(string.Join(";", defaultPort, group5.Host, group7.Host, storedPassword == "s3cret" ? "plain" : "encrypted", group7.Password));
                    return 0;
                }

                if (args[0] == "cache")
                {
                    var store = new MemorySettings();
                    var cache = new ConfigurationCacheProvider(null, new ConfigurationCacheProviderConfig { ServiceName = "tests", ShouldUseMessenger = false });
                    var provider = new CachingConfigurationProvider(cache, store, null, 5, null);
                    provider.UpdateConfiguration(new QuotaConfig { Max = 10 });
                    store.SetValue("Quota.max", 5, null, "20");
                    int cached = provider.ReadConfiguration<QuotaConfig>().Max;
                    provider.DeleteConfiguration(typeof(QuotaConfig));
                    try
                    {
                        provider.ReadConfiguration<QuotaConfig>();
                        Console.WriteLine(cached + ";read");
                    }
                    catch (ConfigurationErrorsException)
                    {
                        Console.WriteLine(cached + ";required");
                    }

                    return 0;
                }

                if (args[0] == "cachelock")
                {
                    var cache = new FlakyCache();
                    try
                    {
                        cache.GetItems();
                    }
                    catch (InvalidOperationException)
                    {
                    }

                    var second = System.Threading.Tasks.Task.Run(() => cache.GetItems().Count);
                    Console.WriteLine(second.Wait(10000) ? "loaded " + second.Result : "blocked");
                    return 0;
                }

                var audience = new JwtAudience { ClientId = args[2], Base64Secret = args[3] };
                if (args[0] == "publish")
                {
                    var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = args[1] }, ConfigurationUserLevel.None);
                    using (var messenger = new RestMessenger(audience, (MessagingConfigSection)config.GetSection("messaging"), null))
                    {
                        Console.WriteLine((int)messenger.Publish(args[4], new TextMessage { Text = args[5] }).Result);
                    }
                }
                else
                {
                    using (var client = new McPublicServiceClient(new RestApiConfigSection { Name = "mc", BaseUri = args[1] }))
                    {
                        var token = client.RequestToken(audience, args[4], args[5]).Result;
                        client.Connection.ApplyToken(token.Token);
                        Console.WriteLine(client.GetDevice(args[6]).Result.DeviceName);
                    }
                }

                return 0;
            }
            catch (AggregateException exception) when (exception.InnerException is RestRequestException)
            {
                Console.WriteLine("RestRequestException " + ((RestRequestException)exception.InnerException).StatusCode);
                return 1;
            }
        }

        public class TextMessage
        {
            public string Text { get; set; }
        }

        public class MailConfig
        {
            [ConfigurationSetting("Mail.host", IsGroupSetting = true)]
            public string Host { get; set; }

            [ConfigurationSetting("Mail.port"), DefaultValue(587)]
            public int Port { get; set; }

            [ConfigurationSetting("Mail.password", EncryptToStorage = true)]
            public string Password { get; set; }
        }

        public class QuotaConfig
        {
            [ConfigurationSetting("Quota.max", IsGroupSetting = true, Required = true)]
            public int Max { get; set; }
        }

        /// <summary>
        /// A cache whose data source is unreachable on the first load only.
        /// </summary>
        public class FlakyCache : AbstractCacheProvider<int, string>
        {
            private bool _reachable;

            public FlakyCache() : base(TimeSpan.FromMinutes(5))
            {
            }

            protected override void PopulateItems()
            {
                if (!_reachable)
                {
                    _reachable = true;
                    throw new InvalidOperationException("data source unreachable");
                }

                CachedItems[1] = "one";
            }
        }

        /// <summary>
        /// The settings store as a dictionary, in place of the settings database.
        /// </summary>
        public class MemorySettings : ISettingsDataProvider
        {
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

            public bool TryGetValue(string key, int? groupId, Guid? userInfoPublicId, out string value) => _values.TryGetValue(key + "|" + groupId + "|" + userInfoPublicId, out value);

            public void SetValue(string key, int? groupId, Guid? userInfoPublicId, string value) => _values[key + "|" + groupId + "|" + userInfoPublicId] = value;

            public void Delete(string key, int? groupId, Guid? userInfoPublicId) => _values.Remove(key + "|" + groupId + "|" + userInfoPublicId);
        }
    }
}
