/*
 * Opens a TLS client connection to a host and port taken from the request URL, then reads and
 * writes through that stream. ConnectAsync must run before ReadAsync or WriteAsync, which use the
 * stream it creates.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Dratavo.TelnoNex.TunnelService.Channels
{
  /// <summary>Channel for handling SSL communication.</summary>
  class SslChannel : SessionChannel, IDisposable
  {
    private const int SessionTimeout = 10000;

    private HttpListenerContext _context;

    private TcpClient _client;

    private SslStream _ssl;

    public override bool IsConnected
    {
      get
      {
        // True only after the TLS handshake has succeeded, and false after Close.
        if (_ssl != null)
        {
          return _ssl.IsAuthenticated;
        }
        return false;
      }
    }

    public SslChannel(HttpListenerContext context)
    {
      this._context = context;
    }

    public override void Close()
    {
      if (_ssl != null)
      {
        _ssl.Dispose();
        _ssl = null;
      }
      if (_client != null)
      {
        _client.Close();
        _client = null;
      }
    }

    public override async Task ConnectAsync()
    {
      string host = "";
      int port = 0;
      // Element 1 is used as the host and element 2 as the port. An unparsable port leaves 0, so
      // the defaults below apply.
      string[] urlComponents = Session.ParseRequestUrl(_context.Request.Url.ToString());
      if (urlComponents != null && urlComponents.Length > 1)
      {
        host = urlComponents[1];
      }
      if (urlComponents != null && urlComponents.Length > 2)
      {
        int.TryParse(urlComponents[2], out port);
      }
      if (string.IsNullOrEmpty(host))
      {
        host = "www.google.com";
      }
      if (port == 0)
      {
        port = 443;
      }
      // Releases any earlier stream and socket so that reconnecting does not leak them.
      Close();
      _client = new TcpClient();
      await TimeoutWait(_client.ConnectAsync(host, port));
      _ssl = new SslStream(_client.GetStream());
      // The server certificate is validated against this host name.
      await TimeoutWait(_ssl.AuthenticateAsClientAsync(host));
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count)
    {
      return TimeoutWait(_ssl.ReadAsync(buffer, offset, count));
    }

    public override Task WriteAsync(byte[] buffer, int offset, int count)
    {
      return TimeoutWait(_ssl.WriteAsync(buffer, offset, count));
    }

    public new void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private new void Dispose(bool disposing)
    {
      if (disposing)
      {
        Close();
      }
    }
  }
}
