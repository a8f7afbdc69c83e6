using System.Net.WebSockets;
using System.Threading.Tasks;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl;

namespace Dratavo.RemoteControl.Tests;

/// <summary>
/// One fixture serves every test in this class, so each test uses its own device id to keep its
/// session apart from the others.
/// </summary>
public class RemoteControlServerTests : IClassFixture<RemoteControlFixture>
{
    private readonly RemoteControlFixture fixture;

    public RemoteControlServerTests(RemoteControlFixture fixture) => this.fixture = fixture;

    [Fact]
    public async Task HostListensForWebClientsOnLoopback()
    {
        using var client = await fixture.ConnectWebClientAsync();

        Assert.Equal(WebSocketState.Open, client.State);
        Assert.Contains(fixture.Host.ChannelHost, fixture.Host.Server.GetAllHosts());
    }

    [Fact]
    public async Task WebInitIsRefusedWithoutViewScreenAndAcceptedWithIt()
    {
        using var refused = await fixture.ConnectWebClientAsync();
        using var accepted = await fixture.ConnectWebClientAsync();

        await fixture.SendInitAsync(refused, "device-denied");
        await fixture.SendInitAsync(accepted, "device-allowed");

        // The init is handled after SendInitAsync returns, so the test polls for the session
        // before asserting on it.
        RemoteControlFixture.WaitUntil(() => fixture.Host.Router.SessionManager.GetSession("device-allowed") != null);
        Assert.NotNull(fixture.Host.Router.SessionManager.GetSession("device-allowed"));
        Assert.Null(fixture.Host.Router.SessionManager.GetSession("device-denied"));
        // Only the accepted init reaches the device. Once it is taken, an empty Received shows the
        // refused init was never forwarded.
        Assert.IsType<InitRcMessageRequest>(fixture.Device.Take());
        Assert.Empty(fixture.Device.Received);
    }

    [Fact]
    public async Task MessagesAreRoutedBetweenWebClientAndDeviceHostOfOneSession()
    {
        using var client = await fixture.ConnectWebClientAsync();
        await fixture.SendInitAsync(client, "device-routed");
        // The init is taken first so that the next Take yields the routed rename.
        Assert.IsType<InitRcMessageRequest>(fixture.Device.Take());

        await RemoteControlFixture.SendAsync(client, new DosRenameFileMessage { OrigName = @"\Temp\a.txt", NewName = @"\Temp\b.txt" });
        var atDevice = Assert.IsType<DosRenameFileMessage>(fixture.Device.Take());
        Assert.Equal(@"\Temp\b.txt", atDevice.NewName);

        fixture.Device.Send(new DosDeleteFolderMessage { FilePath = @"\Temp\old" });
        var atClient = await RemoteControlFixture.ReceivePocketCommAsync(client);
        Assert.Equal(@"\Temp\old", Assert.IsType<DosDeleteFolderMessage>(atClient).FilePath);
    }
}
