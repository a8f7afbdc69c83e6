/*
 * Checks whether this machine can be reached by the supplied broker hostname over TCP. The cmdlet
 * picks a local port at or above 10000 that is not seen in use, starts a background listener on
 * all interfaces at that port, then connects to BrokerHost on the same port. A completed connect
 * means the hostname routes back to this machine's listener. Any exception along the way, such as
 * a failed name lookup or a refused or timed-out connection, is reported as a failure with its
 * message.
 */
using System.Management.Automation;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Dratavo.NetStandard;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.PowerShell;

namespace Dratavo.CloudLink.Broker.Administration.CloudLink;

/// <summary>Tests network connections between broker and target endpoints.</summary>
[Cmdlet(VerbsDiagnostic.Test, "BrokerHostnameConnection", SupportsShouldProcess = true)]
public sealed class TestBrokerHostnameConnection : BaseShouldProcessCmdlet
{
    /// <summary>
    /// Ports below this value are never tried.
    /// </summary>
    private const int StartingPort = 10000;

    public TestBrokerHostnameConnection()
        : base(Listeners.FileAuditListener, "Broker Hostname String")
    {
    }

    /// <summary>Broker Hostname.</summary>
    [Parameter(Mandatory = true, Position = 0)]
    [ValidateNotNullOrEmpty]
    public string BrokerHost { get; set; }

    /// <inheritdoc />
    public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder)
    {
        builder.Add(() => BrokerHost);
    }

    /// <inheritdoc />
    protected override Result OperationImplementation()
    {
        using var client = new TcpClient();

        try
        {
            // Zero is the sentinel GetAvailablePort returns when no free port was found.
            var portNumber = GetAvailablePort(StartingPort);
            if (portNumber == 0)
            {
                WriteObject("No port available for testing");
                return Result.Failed;
            }

            // The listener must be running before Connect, otherwise the connection would be
            // refused even for a correct hostname.
            CreateServer(portNumber);
            client.Connect(BrokerHost, portNumber);

            return Result.Succeeded;
        }
        catch (Exception e)
        {
            // Only the exception message is written, not the stack trace.
            WriteObject($"Broker connection failed. Error: {e.Message}");
            return Result.Failed;
        }
    }

    // Create a Server locally to test if the Broker can connect to the specified hostname endpoint
    private static void CreateServer(int port)
    {
        // Binding to IPAddress.Any accepts the connection on whichever local interface the
        // hostname resolves to.
        var tcp = new TcpListener(IPAddress.Any, port);
        tcp.Start();
        // A background thread does not keep the process alive, so the endless accept loop ends
        // when the host process exits.
        new Thread(() =>
            {
                while (true)
                {
                    var client = tcp.AcceptTcpClient();

                    // Close the client which disconnects.
                    ThreadPool.QueueUserWorkItem(_ => client.Close());
                }
            }
        )
        { IsBackground = true }.Start();
    }

    // Get the first available port at or above the starting port
    private static int GetAvailablePort(int startingPort)
    {
        var portsInUse = new List<int>();
        var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

        var ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
        var tcpConnectionInfo = ipGlobalProperties.GetActiveTcpConnections();

        // Both local ends of active connections and active listeners count as used, restricted to
        // the range being searched.
        portsInUse.AddRange(tcpConnectionInfo.Where(n => n.LocalEndPoint.Port >= startingPort).Select(n => n.LocalEndPoint.Port));
        portsInUse.AddRange(ipEndPoints.Where(n => n.Port >= startingPort).Select(n => n.Port));
        portsInUse.Sort();

        // The search covers startingPort up to 65534. For example, if 10000 and 10001 are in use,
        // 10002 is returned. A port that is taken after this scan can still make the listener
        // fail.
        for (var portNumber = startingPort; portNumber < ushort.MaxValue; portNumber++)
        {
            if (!portsInUse.Contains(portNumber))
            {
                return portNumber;
            }
        }

        return 0;
    }
}
