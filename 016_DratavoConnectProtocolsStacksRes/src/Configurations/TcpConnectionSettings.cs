using Microsoft.Extensions.Configuration;
using System;
using System.Text;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Configurations;

/// <summary>
/// Configuration settings for TCP-over-REST printer connections.
/// </summary>
public class TcpConnectionSettings
{
    /// <summary>
    /// RestConfiguration starts with this instance as its TcpConnectionSettings, and configuration
    /// binding fills an existing instance, so bound values land in this shared object.
    /// </summary>
    public static TcpConnectionSettings Default { get; } = new();

    /// <summary>
    /// Gets or sets the maximum number of retry attempts for a TCP connection.
    /// </summary>
    [ConfigurationKeyName("tcpMaxRetries")]
    public int TcpMaxRetries { get; set; } = 3;

    /// <summary>
    /// Gets or sets the TCP connection timeout in milliseconds.
    /// </summary>
    [ConfigurationKeyName("tcpConnectTimeoutMs")]
    public int TcpConnectTimeoutMs { get; set; } = 30000;

    /// <summary>
    /// Gets or sets the TCP send timeout in milliseconds.
    /// </summary>
    [ConfigurationKeyName("tcpSendTimeoutMs")]
    public int TcpSendTimeoutMs { get; set; } = 15000;

    /// <summary>
    /// Gets or sets the TCP receive timeout in milliseconds.
    /// </summary>
    [ConfigurationKeyName("tcpResponseTimeoutMs")]
    public int TcpResponseTimeoutMs { get; set; } = 15000;

    /// <summary>
    /// Gets or sets the encoding name used for receiving TCP responses from printers
    /// (e.g., "ASCII", "UTF-8", "IBM437"). Defaults to "ASCII".
    /// </summary>
    [ConfigurationKeyName("tcpReceiveEncoding")]
    public string TcpReceiveEncodingName { get; set; } = "ASCII";

    /// <summary>Resolved from <see cref="TcpReceiveEncodingName"/>. Not read from IConfiguration.</summary>
    [JsonIgnore]
    public Encoding TcpReceiveEncoding => ResolveEncoding(TcpReceiveEncodingName, Encoding.ASCII);

    // Name or code page number (e.g. "ASCII", "UTF-8", "437"); falls back safely.
    private static Encoding ResolveEncoding(string name, Encoding fallback)
    {
        // Runs on every read of TcpReceiveEncoding. A null, empty or whitespace name gives the
        // fallback, which is ASCII there.
        if (string.IsNullOrWhiteSpace(name))
        {
            return fallback;
        }
        try
        {
            // Tried first as an encoding name such as "UTF-8" or "ASCII".
            return Encoding.GetEncoding(name.Trim());
        }
        catch
        {
            // int.TryParse accepts surrounding whitespace, so " 437 " is read as code page 437.
            if (int.TryParse(name, out int codePage))
            {
                // On .NET, code pages such as 437 resolve only when a code-pages provider is
                // registered; otherwise this falls through to the fallback.
                try { return Encoding.GetEncoding(codePage); } catch { }
            }
            return fallback;
        }
    }

    /// <summary>
    /// Gets or sets the maximum number of bytes to accumulate in the TCP response buffer
    /// before giving up on reading.
    /// </summary>
    [ConfigurationKeyName("tcpMaxResponseSizeBytes")]
    public int TcpMaxResponseSizeBytes { get; set; } = 2097152;

    /// <summary>
    /// Gets or sets the maximum number of concurrent TCP connections accepted by the SII handler.
    /// </summary>
    [ConfigurationKeyName("tcpMaxConcurrentConnections")]
    public int TcpMaxConcurrentConnections { get; set; } = 1000;

    /// <summary>
    /// Gets or sets the maximum number of concurrent TCP handshake tasks accepted by the SII handler.
    /// Excess connections are dropped before entering the handshake phase.
    /// </summary>
    [ConfigurationKeyName("tcpMaxConcurrentHandshakes")]
    public int TcpMaxConcurrentHandshakes { get; set; } = 200;

    /// <summary>
    /// Gets or sets the TCP file transfer timeout in milliseconds, used for long-running
    /// operations such as FILEEXPORT that may take up to 10 minutes.
    /// </summary>
    [ConfigurationKeyName("tcpFileTransferTimeoutMs")]
    public int TcpFileTransferTimeoutMs { get; set; } = 600000;
}
