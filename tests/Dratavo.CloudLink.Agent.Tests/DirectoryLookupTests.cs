using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.CloudLink.Abstractions.Directory;
using Dratavo.CloudLink.Abstractions.Transport;
using Dratavo.CloudLink.Abstractions.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses;
using Dratavo.CloudLink.Broker.Tests;
using Dratavo.CloudLink.GrpcServer.Services.DirectoryServices;
using Dratavo.DirectoryServices;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;
using Xunit;
using Contracts = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using IRemoteDirectoryService = Dratavo.CloudLink.Abstractions.Directory.IDirectoryService;
using LdapConnectionInfo = Dratavo.DirectoryServices.Model.LdapConnectionInfo;

namespace Dratavo.CloudLink.Agent.Tests
{
    /// <summary>
    /// Debian's slapd (apt-get install slapd) on 127.0.0.1 with one user, started from a config file
    /// in a fresh folder. The bind account is the OpenDirectory one: uid=admin,cn=users,{root}.
    /// </summary>
    public sealed class Slapd : IDisposable
    {
        public const string Root = "dc=example,dc=org";

        /// <summary>
        /// Each fixture gets its own temp folder, and Dispose deletes it along with the database.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("slapd").FullName;
        private readonly Process _process;

        public Slapd()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "db"));
            var config = Path.Combine(_folder, "slapd.conf");
            // mdb backend capped at 10485760 bytes (10 × 1024 × 1024). The rootdn is the bind
            // account with password admin-secret.
            File.WriteAllText(config, string.Join("\n",
                "include /etc/ldap/schema/core.schema", "include /etc/ldap/schema/cosine.schema", "include /etc/ldap/schema/inetorgperson.schema",
                "modulepath /usr/lib/ldap", "moduleload back_mdb", "database mdb", "maxsize 10485760",
                $"suffix \"{Root}\"", $"rootdn \"uid=admin,cn=users,{Root}\"", "rootpw admin-secret", $"directory {_folder}/db", ""));
            // The base entry comes before the user because it is the user's parent.
            File.WriteAllText(Path.Combine(_folder, "data.ldif"), string.Join("\n",
                $"dn: {Root}", "objectClass: dcObject", "objectClass: organization", "o: Example", "dc: example", "",
                $"dn: uid=jdoe,{Root}", "objectClass: inetOrgPerson", "uid: jdoe", "cn: John Doe", "givenName: John", "sn: Doe", "mail: jdoe@example.org", ""));
            // slapadd fills the database offline, so it must finish before slapd opens the same
            // folder. Its exit code is not checked.
            Process.Start("slapadd", new[] { "-f", config, "-l", Path.Combine(_folder, "data.ldif") })!.WaitForExit();

            Port = BrokerEnvironment.FreePort();
            // -d 0 keeps slapd in the foreground, so _process is the server itself and Kill stops
            // it.
            _process = Process.Start(new ProcessStartInfo("slapd", $"-d 0 -f {config} -h ldap://127.0.0.1:{Port}/") { RedirectStandardError = true })!;
            // This waits up to 100 × 100 ms for the port to accept. If it never does, the
            // constructor still returns and the tests fail on connect.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using var tcp = new TcpClient();
                    tcp.Connect(IPAddress.Loopback, Port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>
    /// One slapd instance serves every test in this class.
    /// </summary>
    public sealed class DirectoryLookupTests : IClassFixture<Slapd>
    {
        private sealed class Timeouts : ILdapTimeoutSettings
        {
            public TimeSpan OperationTimeout => TimeSpan.FromSeconds(10);
            public TimeSpan UserGroupSidsCacheTimeout => TimeSpan.FromMinutes(1);
            public TimeSpan CacheExpiryTimeInHrs => TimeSpan.FromHours(1);
        }

        private readonly Slapd _slapd;

        public DirectoryLookupTests(Slapd slapd)
        {
            _slapd = slapd;
        }

        // An OpenLDAP directory of inetOrgPerson entries, given as the connection's own schema.
        private static Schema InetOrgPersonSchema() => new Schema(
            new GeneralAttributes("objectClass", "inetOrgPerson", "groupOfNames"),
            new RootDseAttributes("namingContexts"),
            new UserAttributes("entryUUID", "cn", "uid", "mail", "(&(objectClass=inetOrgPerson)(|(cn={0})(uid={0})))",
                "(&(objectClass=inetOrgPerson)(|(cn={0}*)(uid={0}*)))", "uid", "pwdLastSet", "givenName", "middleName", "sn", "telephoneNumber",
                "(&(objectClass=inetOrgPerson)(mail={0}))"),
            new GroupAttributes("entryUUID", "cn", "cn", "mail", "(&(objectClass=groupOfNames)(cn={0}*))", "member", "member"));

        /// <summary>
        /// The bind name "admin" combines with the OpenDirectory context into the rootdn. Only the
        /// password varies, so a wrong-password case can be built.
        /// </summary>
        private LdapConnectionInfo Directory(string password) => new LdapConnectionInfo("127.0.0.1", _slapd.Port, EncryptionType.None, false,
            AuthenticationType.Basic, new UserCredential("admin", password), Slapd.Root, ContextProviderType.OpenDirectory, InetOrgPersonSchema(), null, false, false, null, null);

        private IDirectoryServiceContext Connect(string password) => new LdapService(NullLogger.Instance, new Timeouts()).CreateContext(Directory(password));

        [Fact]
        public Task UserLookupsSentFromTheBrokerSideAreAnsweredByTheAgentFromLdap() => AgentProgramTests.WithAgentAsync(async cloud =>
        {
            // The directory is registered first; the token in its answer names it in the search
            // that follows.
            var added = cloud.Read<DirectoryResponse>(await cloud.ExchangeAsync(
                RemoteAction.GetName<IRemoteDirectoryService, Contracts.LdapConnectionInfo, DirectoryResponse>(ds => ds.AddDirectory), Directory("admin-secret").ToContract()));
            var answer = cloud.Read<IEnumerable<Contracts.UserPrincipal>>(await cloud.ExchangeAsync(
                RemoteAction.GetName<IRemoteDirectoryService, DirectorySearchRequest, IEnumerable<Contracts.UserPrincipal>>(ds => ds.GetUsers),
                new DirectorySearchRequest { DirectoryToken = added.Response.Token, SearchCriteria = "jdoe" }));

            Assert.Null(answer.Exception);
            var user = Assert.Single(answer.Response);
            Assert.Equal($"uid=jdoe,{Slapd.Root}", user.DistinguishedName);
            Assert.Equal("Doe", user.LastName);

            // The remote context: a context for the same directory, then the user by name.
            var context = cloud.Read<Guid>(await cloud.ExchangeAsync(RemoteAction.GetName<IRemoteContextService, LdapConnectionInfoRequest, Guid>(rc => rc.CreateContext),
                new LdapConnectionInfoRequest { LdapConnectionInfo = Directory("admin-secret").ToContract() }));
            // The Guid returned by CreateContext is the Id that selects that context.
            var found = cloud.Read<UserPrincipalResponse>(await cloud.ExchangeAsync(RemoteAction.GetName<IRemoteContextService, NameRequest, UserPrincipalResponse>(rc => rc.GetUser),
                new NameRequest { Id = context.Response, Name = "jdoe" }));
            Assert.Equal("jdoe@example.org", found.Response.UserPrincipal.EmailAddress);
        });

        [Fact]
        public void UserIsLookedUpOnTheLdapServer()
        {
            using var context = Connect("admin-secret");

            var user = context.GetUser("jdoe");

            Assert.Equal($"uid=jdoe,{Slapd.Root}", user.DistinguishedName);
            Assert.Equal("jdoe@example.org", user.EmailAddress);
            Assert.Equal("Doe", user.LastName);
            // An unknown user yields null, not an exception.
            Assert.Null(context.GetUser("nobody"));
        }

        [Fact]
        public void WrongBindPasswordIsRefused()
        {
            // The bind happens when the context is created, so a refused password fails there,
            // wrapped in DirectoryServiceException.
            var error = Assert.Throws<DirectoryServiceException>(() => Connect("wrong"));
            Assert.IsType<System.Security.Authentication.InvalidCredentialException>(error.InnerException);
        }
    }
}
