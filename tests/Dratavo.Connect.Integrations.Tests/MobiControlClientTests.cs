using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.MobicontrolIntegration;
using Xunit;

namespace Dratavo.Connect.Integrations.Tests;

/// <summary>
/// MobiControlClient against a MobiControl stand-in: a token from /api/token, then device searches by
/// MAC address whose matches fill the inventory devices.
/// </summary>
public sealed class MobiControlClientTests : IAsyncLifetime
{
    private readonly List<string> _tokenRequests = new();
    private readonly List<string> _searchFilters = new();
    /// <summary>
    /// Changed per test; the token body is written even with an error status.
    /// </summary>
    private int _tokenStatus = 200;
    private LocalServer _server;

    public async Task InitializeAsync() => _server = await LocalServer.StartAsync(app =>
    {
        app.MapPost("/api/token", async context =>
        {
            var form = await context.Request.ReadFormAsync();
            _tokenRequests.Add($"{form["grant_type"]}|{form["username"]}|{form["password"]}|{form["client_id"]}|{form["client_secret"]}");
            context.Response.StatusCode = _tokenStatus;
            await context.Response.WriteAsync("{\"access_token\":\"mc-token\",\"refresh_token\":\"r1\",\"expires_in\":3600}");
        });
        app.MapGet("/api/devices/search", async context =>
        {
            // Records the bearer and filter of each search.
            _searchFilters.Add(context.Request.Headers.Authorization + "|" + context.Request.Query["filter"]);
            await context.Response.WriteAsync(
                "[{\"MACAddress\":\"00-1A-2B-3C-4D-5E\",\"DeviceName\":\"Scanner 7\",\"Model\":\"TC52\",\"Manufacturer\":\"Zebra\"}]");
        });
    });

    public async Task DisposeAsync() => await _server.DisposeAsync();

    [Fact]
    public async Task MatchingDevicesAreFilledFromTheMobiControlSearch()
    {
        // A lower-case, colon-separated MAC must still match the dash-separated one MobiControl
        // returns.
        var matched = new InventoryDevice { MacAddress = "00:1a:2b:3c:4d:5e" };
        var other = new InventoryDevice { MacAddress = "AA:BB:CC:DD:EE:FF", DeviceName = "printer" };

        await new MobiControlClient().SearchMobiControlDevices(Settings(), new List<InventoryDevice> { matched, other });

        Assert.Equal(("Scanner 7", "TC52", "Zebra", InventoryDeviceMangedIn.DratavoMobicontrol),
            (matched.DeviceName, matched.Model, matched.Manufacturer, matched.ManagedIn));
        Assert.Equal(("printer", InventoryDeviceMangedIn.None), (other.DeviceName, other.ManagedIn));
        Assert.Equal(new[] { "password|admin|pw|mc-client|mc-secret" }, _tokenRequests);
        var filter = Assert.Single(_searchFilters);
        Assert.StartsWith("Bearer mc-token|", filter);
        // Each MAC is searched in three upper-case forms: bare, dashed and colon-separated.
        Assert.Contains("MACAddress = '001A2B3C4D5E' OR MACAddress = '00-1A-2B-3C-4D-5E' OR MACAddress = '00:1A:2B:3C:4D:5E'", filter);
        Assert.Contains("MACAddress = 'AABBCCDDEEFF'", filter);
    }

    [Fact]
    public async Task DevicesGoInBatchesOfTwentyUnderOneToken()
    {
        // 25 devices make one batch of 20 and one of 5, so two searches.
        var devices = Enumerable.Range(0, 25).Select(i => new InventoryDevice { MacAddress = $"00:00:00:00:00:{i:X2}" }).ToList();

        await new MobiControlClient().SearchMobiControlDevices(Settings(), devices);

        Assert.Single(_tokenRequests);
        Assert.Equal(2, _searchFilters.Count);
        // The first batch of 20 devices splits into 100 pieces on " OR ", five per device.
        Assert.Equal(20 * 5, _searchFilters[0].Split(" OR ").Length);
    }

    [Fact]
    public async Task RefusedTokenLeavesTheInventoryAloneWithoutThrowing()
    {
        // A refused token must end the run before any search and leave devices unchanged.
        _tokenStatus = 401;
        var device = new InventoryDevice { MacAddress = "00:1a:2b:3c:4d:5e" };

        await new MobiControlClient().SearchMobiControlDevices(Settings(), new List<InventoryDevice> { device });

        Assert.Single(_tokenRequests);
        Assert.Empty(_searchFilters);
        Assert.Null(device.DeviceName);
    }

    private MobiControlConfig Settings() => new()
    {
        Enabled = true,
        Url = _server.Uri.ToString().TrimEnd('/'),
        UserName = "admin",
        Password = "pw",
        ClientId = "mc-client",
        ClientSecret = "mc-secret",
        CertificateBase64 = Convert.ToBase64String(LocalServer.SelfSigned("MobiControl CA").RawData)
    };
}
