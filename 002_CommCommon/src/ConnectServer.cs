/*
 * Accepts TLS connections on the given port on every IPv6 address, requiring client certificates,
 * with certificate checks routed through CertValWrapper. The constructor only stores settings;
 * Start builds a new MessageProtocolHandler, sets static and per-service configuration, and opens
 * the listener. Client ids are attached to connections only through RegisterClient, and Send and
 * DisconnectClient look connections up by that id. When the handler reports a closed connection,
 * entries whose remote endpoint matches are removed from clientsMap and OnClientDisconnected is
 * raised. Stop disconnects every registered client, unsubscribes, and stops the listener and the
 * handler.
 */
using Serilog;
using Dratavo.Comm;
using static Dratavo.Comm.Log;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Certificate;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace CommCommon;

public class ConnectServer : Service
{
	private static readonly ILogger Log;
	static ConnectServer()
	{
		// Runs once per process before the first instance, so both message types are registered
		// with the factory before any server starts.
		Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
		MessageFactory.Register(typeof(CommDebugMsg), false);
		MessageFactory.Register(typeof(CommPulseMsg), false);
	}

	MessageProtocolHandler messageProtocolHandler;

	private X509Certificate2 cert;
	private X509Certificate2? rootCert;
	private CertValWrapper certval;
	/// <summary>
	/// Keys are client ids from RegisterClient, values their connections; a concurrent dictionary
	/// lets the close handler remove entries while Stop enumerates or Send reads.
	/// </summary>
	private ConcurrentDictionary<string, ICommConnection> clientsMap = new();
	private int port;
	private string name;
	private bool debug;

	public event EventHandler<ClientDisconnectedEventArgs> OnClientDisconnected;

	public bool IsListening { get; private set; }

	public ConnectServer(int port, X509Certificate2 cert, RemoteCertificateValidationCallback certValidation = null, bool debug = false, X509Certificate2? rootCert = null) : base()
	{
		this.port = port;
		this.debug = debug;
		name = $"server:{port}";
		this.cert = cert;
		this.rootCert = rootCert;

		certval = new CertValWrapper();
		certval.name = name;
		certval.actualCallback = certValidation;
	}

	public void Start()
	{
		Log.Information("{Name} starting", name);
		// A new handler per Start, so a Start after Stop does not reuse the stopped one.
		messageProtocolHandler = new MessageProtocolHandler();
		// Send pulse messages every 3 minutes
		messageProtocolHandler.PulseInterval = 180;
		// Disable global pulse timeout
		messageProtocolHandler.PulseTimeout = 0;
		messageProtocolHandler.MaxMessageLength = Int32.MaxValue;
		// Static, shared with ConnectClient.
		CommEnvironment.MaxInputDataLength = Int32.MaxValue;
		// Debug Mode
		if (debug)
		{
			Log.Information("{Name} Debug Mode {Debug}", name, debug);
			messageProtocolHandler.DebugLevel = 2;
			// Static; ConnectClient sets it to false in debug mode, so the last setter wins.
			MessageProtocolHandler.LogMessageDetails = true;
			Dratavo.Comm.Log.LogWriter = new CommLogWrapper();
			Dratavo.Comm.Log.LogLevel = LogType.Debug;
		}
		Configuration.NetworkStats.Enabled = false;

		// Disable Protocol version upgrade
		MessageProtocolHandler.AutoUpgrade = false;
		MessageProtocolHandler.SupportedVersion = CommVersion.CommV208;
		// Subscribed before the handler starts so no close goes unreported.
		messageProtocolHandler.OnConnectionClosed += MessageProtocolHandler_OnConnectionClosed;

		Configuration.Protocol = messageProtocolHandler;
		Configuration.LocalCertificate = cert;

		Configuration.Ssl = true;
		// Connections without a client certificate are refused; ConnectClient supplies one as its
		// LocalCertificate.
		Configuration.RequireClientCertificate = true;
		Configuration.CheckCertificateRevocation = false;
		Configuration.UserCertificateValidationCallback = new RemoteCertificateCustomValidationCallback(certval.CertCallback);

		if (rootCert != null)
		{
			Log.Information("adding root cert {GetCertInfoForLog}", CertificateUtilities.GetCertInfoForLog(rootCert));
			Configuration.AddCACertificate(rootCert);
		}
		else
			Log.Warning("no root cert");

		messageProtocolHandler.Start();
		var serverEndPoint = new IPEndPoint(IPAddress.IPv6Any, port);
		base.Start(serverEndPoint);

		// Set only after base.Start returns, so it stays false if starting throws.
		IsListening = true;

	}
	public void RegisterClient(string clientId, ICommConnection connection)
	{
		// The indexer overwrites, so registering an id again replaces its earlier connection
		// without disconnecting it.
		clientsMap[clientId] = connection;
	}

	public void ToggleCommTracer()
	{
		Log.Information("{Name} Comm tracer toggle", name);
		// Flips between 2 and 0; any other value, such as 1, becomes 2.
		if (messageProtocolHandler.DebugLevel == 2)
			messageProtocolHandler.DebugLevel = 0;
		else
			messageProtocolHandler.DebugLevel = 2;
		Console.WriteLine($"CT: {messageProtocolHandler.DebugLevel}");
	}

	private void MessageProtocolHandler_OnConnectionClosed(object sender, IConnection e)
	{
		// The close event gives only a connection, so entries are found by comparing remote
		// endpoint strings.
		var matches = clientsMap.Where(kvp => kvp.Value.DataLink.RemoteEndPointAsString == e.RemoteEndPointAsString).ToList();
		string cid = null;
		foreach (var match in matches) // should be only one match
		{
			// Keeps the first matched key; if two ids share the endpoint both are removed but only
			// the first is reported.
			cid ??= match.Key;
			Log.Information("{Name} removing client {WKey}", name, match.Key);
			clientsMap.Remove(match.Key, out var conn);
		}

		// clientId is null when no entry matched, for example a connection that never went through
		// RegisterClient.
		var args = new ClientDisconnectedEventArgs
		{
			connection = e,
			clientId = cid
		};

		OnClientDisconnected?.Invoke(sender, args);
	}

	public void Send(string clientId, Message message)
	{
		// An unknown id only logs a warning; the message is dropped and nothing is thrown.
		if (clientsMap.TryGetValue(clientId, out var conn))
		{
			Log.Debug("{Name} sending to {ClientId} {DataLinkRemoteEndPointAsString}", name, clientId, conn.DataLink.RemoteEndPointAsString);
			conn.Send(message);
		}
		else
			Log.Warning("{Name} could not send to unknown client {ClientId}", name, clientId);
	}

	public void Stop()
	{
		Log.Information("{Name} stopping", name);
		// Disconnects are requested before the close handler is unsubscribed.
		foreach (var kvp in clientsMap)
			kvp.Value.Disconnect();
		messageProtocolHandler.OnConnectionClosed -= MessageProtocolHandler_OnConnectionClosed;
		base.Stop();
		// The handler is stopped after the listener.
		messageProtocolHandler.Stop();
		IsListening = false;
	}
	public void DisconnectClient(string clientId)
	{
		if (clientsMap.TryGetValue(clientId, out var conn))
		{
			Log.Information("{Name} disconnecting {ClientId}", name, clientId);
			// The map entry is not removed here; that happens when the close is reported to
			// MessageProtocolHandler_OnConnectionClosed.
			conn.Disconnect();
		}
		else
			Log.Warning("{Name} could not disconnect unknown client {ClientId}", name, clientId);
	}
}
