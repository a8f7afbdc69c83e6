using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Security;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Services;
using Xunit;

namespace Dratavo.SurfBrowser.Tests
{
    /// <summary>
    /// The browser's services as the app registers them, with the profile database under a temporary
    /// LOCALAPPDATA and the Windows credential store replaced by a dictionary; the database is
    /// initialized once, as at app start.
    /// </summary>
    public sealed class SurfFixture : IDisposable
    {
        public SurfFixture()
        {
            // Each fixture instance gets a unique directory, so runs never share a profile
            // database.
            DataHome = Path.Combine(Path.GetTempPath(), "surf-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataHome);
            // On Unix, .NET resolves the local application data folder from XDG_DATA_HOME. It is
            // set before the services are built, so the profile lands under DataHome.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            var services = new ServiceCollection();
            services.ConfigureServices();
            // It is registered after ConfigureServices because GetRequiredService returns the last
            // registration for a type.
            services.AddSingleton<ICredentialService, MemoryCredentialService>();
            Services = services.BuildServiceProvider();
            Services.GetRequiredService<IDatabaseManagementService>().InitializeDataBase();
        }

        public string DataHome { get; }

        public ServiceProvider Services { get; }

        public T Get<T>() => Services.GetRequiredService<T>();

        public void Dispose()
        {
            Services.Dispose();
            // Pooled SQLite connections keep the file open, so the pools are cleared before the
            // directory is deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(DataHome, true);
        }

        private sealed class MemoryCredentialService : ICredentialService
        {
            private readonly ConcurrentDictionary<string, SecureString> store = new ConcurrentDictionary<string, SecureString>();

            /// <summary>
            /// Only the password is kept per target; userName is dropped.
            /// </summary>
            public void AddCredential(string targetName, string userName, SecureString password) => store[targetName] = password;

            /// <summary>
            /// An unknown target yields an empty NetworkCredential, not null.
            /// </summary>
            public NetworkCredential GetCredential(string targetName) =>
                store.TryGetValue(targetName, out var password) ? new NetworkCredential(targetName, password) : new NetworkCredential();
        }
    }

    /// <summary>
    /// Classes marked Collection("Surf") share one SurfFixture, and xUnit does not run them in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("Surf")]
    public sealed class SurfCollection : ICollectionFixture<SurfFixture>
    {
    }
}
