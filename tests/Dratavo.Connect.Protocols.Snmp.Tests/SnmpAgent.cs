using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Dratavo.Connect.Protocols.Snmp.Tests;

/// <summary>
/// An SNMP v2c agent on 127.0.0.1 (a printer's MIB values): it answers gets with the read community and sets with
/// the write community (other communities get no answer, as real agents do), and sends traps.
/// </summary>
internal sealed class SnmpAgent : IDisposable
{
    public const string SerialOid = "1.3.6.1.2.1.47.1.1.1.1.11.0";
    public const string ModelOid = "1.3.6.1.2.1.47.1.1.1.1.13.0";
    public const string SysNameOid = "1.3.6.1.2.1.1.5.0";
    public const string SysLocationOid = "1.3.6.1.2.1.1.6.0";

    /// <summary>
    /// One loopback socket on an OS-chosen port both answers requests and sends traps.
    /// </summary>
    private readonly UdpClient udp = new(new IPEndPoint(IPAddress.Loopback, 0));
    private readonly CancellationTokenSource stop = new();

    public SnmpAgent(string readCommunity, string writeCommunity)
    {
        ReadCommunity = readCommunity;
        WriteCommunity = writeCommunity;
        Values[SerialOid] = new OctetString("XXRBJ191800123");
        Values[ModelOid] = new OctetString("ZT411-203dpi ZPL");
        Values[SysNameOid] = new OctetString("printer-1");
        Values[SysLocationOid] = new OctetString("Dock 4");
        // The serve loop runs in the background until Dispose cancels it.
        _ = Task.Run(ServeAsync);
    }

    public string ReadCommunity { get; }
    public string WriteCommunity { get; }
    public int Port => ((IPEndPoint)udp.Client.LocalEndPoint!).Port;
    public ConcurrentDictionary<string, ISnmpData> Values { get; } = new();

    public void SendTrap(int trapPort, string enterprise, params Variable[] variables)
    {
        // Traps carry the read community.
        var trap = new TrapV2Message(Messenger.NextRequestId, VersionCode.V2, new OctetString(ReadCommunity), new ObjectIdentifier(enterprise), 1234, variables);
        udp.Send(trap.ToBytes(), new IPEndPoint(IPAddress.Loopback, trapPort));
    }

    private async Task ServeAsync()
    {
        while (!stop.IsCancellationRequested)
        {
            UdpReceiveResult received;
            try
            {
                // Cancellation or a disposed socket throws here, and that ends the loop.
                received = await udp.ReceiveAsync(stop.Token);
            }
            catch (Exception)
            {
                return;
            }

            foreach (var request in MessageFactory.ParseMessages(received.Buffer, null))
            {
                var community = request.Community().ToString();
                // A request with the wrong community maps to null and gets no reply at all. An
                // unknown OID in a get comes back as noSuchObject.
                ResponseMessage response = request switch
                {
                    GetRequestMessage when community == ReadCommunity => Respond(request, request.Variables().Select(v =>
                        new Variable(v.Id, Values.TryGetValue(v.Id.ToString(), out var value) ? value : new NoSuchData(SnmpType.NoSuchObject))).ToList()),
                    SetRequestMessage when community == WriteCommunity => Set(request),
                    _ => null
                };
                if (response != null)
                {
                    await udp.SendAsync(response.ToBytes(), received.RemoteEndPoint);
                }
            }
        }
    }

    private ResponseMessage Set(ISnmpMessage request)
    {
        foreach (var variable in request.Variables())
        {
            // Values are keyed by the dotted OID string, so later gets and test asserts see the
            // new value.
            Values[variable.Id.ToString()] = variable.Data;
        }
        // The reply echoes the variables that were set.
        return Respond(request, request.Variables());
    }

    private static ResponseMessage Respond(ISnmpMessage request, System.Collections.Generic.IList<Variable> variables) =>
        new(request.RequestId, VersionCode.V2, request.Community(), ErrorCode.NoError, 0, variables);

    public void Dispose()
    {
        // Cancelling first lets the receive loop end on cancellation rather than on a disposed
        // socket.
        stop.Cancel();
        udp.Dispose();
    }
}
