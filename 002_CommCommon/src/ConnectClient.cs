/*
 * Holds a TLS connection from this process to one server at host:port, registered under the fixed
 * id SERVER_ID in a ServerConnectionManager. The constructor sets up the client certificate,
 * optional root CA, certificate checks through CertValWrapper, retry timing, pulses, message
 * limits, debug logging and a pinned protocol version, then subscribes to connect and disconnect.
 * Start begins the manager and adds the server; Send, IsConnected, Stop and Dispose all act on
 * that manager. Some settings are process-wide statics (CommEnvironment.MaxInputDataLength,
 * MessageProtocolHandler.AutoUpgrade, SupportedVersion, LogMessageDetails, the comm log writer),
 * so ConnectServer and other clients share them.
 */
using Serilog;
using Dratavo.Comm;
using static Dratavo.Comm.Log;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Certificate;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace CommCommon;

public class ConnectClient : IDisposable
{
	private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

	public ConnectClient(X509Certificate2 cert, string host, int port, string clientId, RemoteCertificateValidationCallback certValidation = null, bool debug = false, X509Certificate2 rootCert = null)
	{
		this.host = host;
		this.port = port;
		this.clientId = clientId;
		// Used as the prefix of every log line from this client and from its certificate callback.
		name = $"clientof:{host}:{port}";

		// Without a custom callback, the wrapper accepts the server certificate only when the SSL
		// policy errors are None, and logs chain statuses otherwise.
		certval = new CertValWrapper();
		certval.name = name;
		certval.actualCallback = certValidation;

		serverConnectionManager = new ServerConnectionManager();
		serverConnectionManager.SecureConnectionOnly = true;

		// This is the certificate offered to the server, which ConnectServer requires through
		// RequireClientCertificate.
		serverConnectionManager.Environment.Configuration.LocalCertificate = cert;
		// Without a root cert only a warning is logged; setup continues and acceptance then rests
		// on the SSL policy result or the custom callback.
		if (rootCert != null)
		{
			Log.Information("adding root cert {GetCertInfoForLog}", CertificateUtilities.GetCertInfoForLog(rootCert));
			serverConnectionManager.Environment.Configuration.AddCACertificate(rootCert);
		}
		else
			Log.Warning("no root cert");

		serverConnectionManager.Environment.Configuration.Ssl = true;
		serverConnectionManager.Environment.Configuration.UserCertificateValidationCallback = new RemoteCertificateCustomValidationCallback(certval.CertCallback);

		serverConnectionManager.TimeoutMilliseconds = 3000;
		serverConnectionManager.DelayMilliseconds = 1000;
		serverConnectionManager.DelayMaxIncrementTimes = 2;
		serverConnectionManager.Protocol.PulseInterval = 300;    // 5 mins
		serverConnectionManager.Protocol.PulseTimeout = 0; // we disable this as we want to stay connected
		// Static, so it also raises the limit for ConnectServer and any other client in the
		// process.
		CommEnvironment.MaxInputDataLength = Int32.MaxValue;
		serverConnectionManager.Protocol.MaxMessageLength = Int32.MaxValue;

		if (debug)
		{
			Log.Information("{Name} Debug Mode {Debug}", name, debug);
			serverConnectionManager.Protocol.DebugLevel = 2;
			// Static and set to true by ConnectServer in debug mode, so whichever of the two sets
			// it last decides the value.
			MessageProtocolHandler.LogMessageDetails = false;
			Dratavo.Comm.Log.LogWriter = new CommLogWrapper();
			Dratavo.Comm.Log.LogLevel = LogType.Debug;
		}
		serverConnectionManager.Environment.Configuration.NetworkStats.Enabled = false;

		// Disable Protocol version upgrade
		MessageProtocolHandler.AutoUpgrade = false;
		// ConnectServer pins the same version with auto upgrade off.
		MessageProtocolHandler.SupportedVersion = CommVersion.CommV208;

		// Subscribed here, before Start, so the first connection already raises
		// OnConnectedToServer.
		serverConnectionManager.OnConnected += this.ServerConnectionManager_OnConnected;
		serverConnectionManager.OnDisconnected += this.ServerConnectionManager_OnDisconnected;
	}

	private ServerConnectionManager serverConnectionManager;

	// usage is: serverConnectionManager.Send( SERVER_ID , message )
	// we only use the default 1
	const int SERVER_ID = 1;

	private CertValWrapper certval;
	private string host;
	private int port;
	private string clientId;
	private string name;

	public delegate void OnConnected(string remoteHostPort, ICommConnection connection);
	public delegate void OnDisconnected(string remoteHostPort, string remoteEndPoint2);

	public event OnConnected OnConnectedToServer;

	public event OnDisconnected OnDisconnectedFromServer;

	private void ServerConnectionManager_OnConnected(object sender, ICommConnection connection)
	{
		Log.Information("{Name} Connected to {DataLinkRemoteEndPointAsString}.", name, connection.DataLink.RemoteEndPointAsString);
		Log.Information("CommV: {ConnectionCommVersion} DataLink Secure: {IsSecure}  DataLink Encrypted: {DataLinkIsEncrypted} RemoteCertStatus: {DataLinkRemoteCertificateStatus} SSLError: {DataLinkSslError}",
						connection.CommVersion, connection.DataLink.IsSecure(), connection.DataLink.IsEncrypted, connection.DataLink.RemoteCertificateStatus, connection.DataLink.SslError);
		// Passes the configured host:port, the same text ToString returns, rather than the
		// resolved endpoint, so subscribers can key on it.
		OnConnectedToServer?.Invoke($"{host}:{port}", connection);
	}

	private void ServerConnectionManager_OnDisconnected(object sender, ICommConnection connection)
	{
		Log.Information("{Name} Disconnected from {DataLinkRemoteEndPointAsString}", name, connection.DataLink.RemoteEndPointAsString);
		// The second argument is the data link's actual remote endpoint, which can differ in form
		// from the configured host:port.
		OnDisconnectedFromServer?.Invoke($"{host}:{port}", connection.DataLink.RemoteEndPointAsString);
	}

	public bool IsConnected()
	{
		return serverConnectionManager.IsConnected(SERVER_ID);
	}

	public void Start()
	{
		Log.Information("{Name} client id {ClientId} connecting to {Host}:{Port}", name, clientId, host, port);
		serverConnectionManager.Start();
		// Send and IsConnected address SERVER_ID, which only this call registers with the manager.
		serverConnectionManager.AddServer(SERVER_ID,  $"server {host}:{port}",  host, port);
	}
	public void Send(Message msg)
	{
		Log.Debug("{Name} sending {Message}", name, msg);
		serverConnectionManager.Send(SERVER_ID, msg);
	}

	public void Stop()
	{
		// Stop leaves the manager object in place; Dispose is what disposes it.
		serverConnectionManager.Stop();
	}

	public override string ToString()
	{
		return $"{host}:{port}";
	}

	public void Dispose()
	{
		serverConnectionManager.Dispose();
	}
}
