/*
 * Runs one UpdateAsync of the provider inside a compiled program and checks what reaches the
 * table. Rows hands out copies of its single row, so only Update can change it. Update writes each
 * column whose flag is missing from the ignore mask. PlainKey encrypts by turning the text's UTF-8
 * bytes into Base64 and decrypts by reversing that. Printing the stored secret decoded therefore
 * shows the plain text the provider passed to the key and wrote.
 */
using System;
using System.Linq;
using Xunit;

namespace Dratavo.HelpDesk.Modules.Tests
{
    /// <summary>
    /// The account module's DefaultMcConnectionsProvider over an in-memory McConnections table that writes a column unless
    /// the update names it among the ignored ones, as the table's update procedure does.
    /// </summary>
    public class DefaultMcConnectionsProviderTests
    {
        /// <summary>
        /// The update renames the connection, moves its URL, and sets UpdateClientSecret with a new
        /// secret, while ClientId and GrantType match what is stored. The caller's principal
        /// carries the SystemAdmin claim.
        /// </summary>
        [Fact]
        public void UpdateStoresTheNewNameUrlAndSecret()
        {
            // The provider gets nulls in its other constructor places. Insert and Delete throw
            // NotSupportedException, so an update that tried to insert or delete would throw
            // before the print. The config passed with the source turns the connections feature
            // toggle on.
            string stored = MonoProgram.Run(@"
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Service.Account.Database.Interface;
using Dratavo.HelpDesk.Service.Account.RestApi.Providers;
using Dratavo.HelpDesk.Service.Contracts.Account;

public static class Program
{
    public static void Main()
    {
        var table = new Rows();
        table.Row = new McConnectionsData { Id = 7, ConnectionName = ""East"", AccessUrl = ""https://east.example/MobiControl"", ClientId = ""hd"", ClientSecret = ""b2xk"", GrantType = ""password"" };
        var admin = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(""SystemAdmin"", ""true"") }, ""test""));
        var provider = new DefaultMcConnectionsProvider(null, table, null, admin, new PlainKey(), null, null);
        provider.UpdateAsync(new McConnectionModel { Id = 7, ConnectionName = ""West"", AccessUrl = ""https://west.example/MobiControl"", ClientId = ""hd"", UpdateClientSecret = true, ClientSecret = ""new"", GrantType = ""password"" }).Wait();
        var row = table.Get(7);
        Console.WriteLine(row.ConnectionName + "";"" + row.AccessUrl + "";"" + Encoding.UTF8.GetString(Convert.FromBase64String(row.ClientSecret)));
    }

    private class PlainKey : IRsaKey
    {
        public bool TryEncrypt64(string plainText, out string encryptedBase64) { encryptedBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText)); return true; }
        public bool TryDecrypt64(string encryptedBase64, out string plainText) { plainText = Encoding.UTF8.GetString(Convert.FromBase64String(encryptedBase64)); return true; }
    }

    private class Rows : IMcConnectionsDataProvider
    {
        public McConnectionsData Row;
        public ICollection<McConnectionsData> GetAll() { return new List<McConnectionsData> { Copy(Row) }; }
        public Task<IEnumerable<McConnectionsData>> GetAllAsync() { return Task.FromResult<IEnumerable<McConnectionsData>>(GetAll()); }
        public McConnectionsData Get(int? id) { return id == Row.Id ? Copy(Row) : null; }
        public Task<McConnectionsData> GetAsync(int? id) { return Task.FromResult(Get(id)); }
        public ICollection<McConnectionsData> GetByConnectionName(string name) { return GetAll().Where(r => string.Equals(r.ConnectionName, name, StringComparison.OrdinalIgnoreCase)).ToList(); }
        public Task<IEnumerable<McConnectionsData>> GetByConnectionNameAsync(string name) { return Task.FromResult<IEnumerable<McConnectionsData>>(GetByConnectionName(name)); }
        public void Insert(McConnectionsData value) { throw new NotSupportedException(); }
        public Task<int> InsertAsync(McConnectionsData value) { throw new NotSupportedException(); }
        public void Update(McConnectionsData value, McConnectionsDataColumns ignoreColumns)
        {
            Func<McConnectionsDataColumns, bool> written = column => (ignoreColumns & column) != column;
            if (written(McConnectionsDataColumns.ConnectionName)) Row.ConnectionName = value.ConnectionName;
            if (written(McConnectionsDataColumns.AccessUrl)) Row.AccessUrl = value.AccessUrl;
            if (written(McConnectionsDataColumns.ClientId)) Row.ClientId = value.ClientId;
            if (written(McConnectionsDataColumns.ClientSecret)) Row.ClientSecret = value.ClientSecret;
            if (written(McConnectionsDataColumns.GrantType)) Row.GrantType = value.GrantType;
            if (written(McConnectionsDataColumns.Issuer)) Row.Issuer = value.Issuer;
            if (written(McConnectionsDataColumns.Aliases)) Row.Aliases = value.Aliases;
        }
        public Task<int> UpdateAsync(McConnectionsData value, McConnectionsDataColumns ignoreColumns) { Update(value, ignoreColumns); return Task.FromResult(1); }
        public void Delete(int? id) { throw new NotSupportedException(); }
        public Task<int> DeleteAsync(int? id) { throw new NotSupportedException(); }
        private static McConnectionsData Copy(McConnectionsData r) { return new McConnectionsData { Id = r.Id, ConnectionName = r.ConnectionName, AccessUrl = r.AccessUrl, ClientId = r.ClientId, ClientSecret = r.ClientSecret, GrantType = r.GrantType, Issuer = r.Issuer, Aliases = r.Aliases }; }
    }
}", Config).LastOrDefault();

            // The name and URL are the updated ones, and the stored secret decodes to the new
            // value rather than to the old stored one. This shows that UpdateClientSecret let the
            // ClientSecret column be written.
            Assert.Equal("West;https://west.example/MobiControl;new", stored);
        }

        // The program's config: the MobiControlConnections toggle on.
        private const string Config = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""featureToggles"" type=""Dratavo.HelpDesk.Framework.Core.FeatureToggleConfigCollection, Dratavo.HelpDesk.Framework.Core"" />
  </configSections>
  <featureToggles>
    <add id=""MobiControlConnections"" enabled=""true"" />
  </featureToggles>
</configuration>";
    }
}
