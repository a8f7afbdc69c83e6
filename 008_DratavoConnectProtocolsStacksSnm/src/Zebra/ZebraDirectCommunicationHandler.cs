using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Zebra
{
    /// <summary>
    /// Raw TCP link to a Zebra printer's data port (9100): data sent there is run by the printer (firmware, ZPL,
    /// SGD), and a file is stored on a printer drive with the ZPL ~DY download command.
    /// </summary>
    public class ZebraDirectCommunicationHandler : IDisposable
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public const int DefaultPort = 9100;
        private const int ConnectTimeoutMs = 10000;

        private readonly TcpClient client = new();

        public ZebraDirectCommunicationHandler(string ipAddress, int port = DefaultPort)
        {
            IpAddress = ipAddress;
            Port = port;
        }

        public string IpAddress { get; }

        public int Port { get; }

        /// <summary>
        /// False when the printer does not accept the connection within 10 seconds.
        /// </summary>
        public async Task<bool> ConnectAsync()
        {
            try
            {
                using var cts = new CancellationTokenSource(ConnectTimeoutMs);
                await client.ConnectAsync(IpAddress, Port, cts.Token).ConfigureAwait(false);
                return true;
            }
            catch (Exception ex) when (ex is SocketException or OperationCanceledException)
            {
                Log.Warn($"Cannot connect to Zebra device {IpAddress}:{Port}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Stores the data as file name on the drive ("E" or "E:"): ~DY with binary format, then the bytes.
        /// </summary>
        public async Task DownloadFileAsync(string fileName, int fileSize, Stream data, string drive)
        {
            var name = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName).TrimStart('.');
            var header = $"~DY{drive.TrimEnd(':')}:{name},B,{extension},{fileSize},,";
            var stream = client.GetStream();
            await stream.WriteAsync(Encoding.ASCII.GetBytes(header)).ConfigureAwait(false);
            await data.CopyToAsync(stream).ConfigureAwait(false);
            await stream.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the data as it is to the printer, which runs it (firmware image or command file).
        /// </summary>
        public static async Task<bool> TryDownloadDataToDeviceAsync(string ipAddress, Stream data)
        {
            using var connection = new ZebraDirectCommunicationHandler(ipAddress);
            if (!await connection.ConnectAsync().ConfigureAwait(false))
            {
                return false;
            }

            try
            {
                var stream = connection.client.GetStream();
                await data.CopyToAsync(stream).ConfigureAwait(false);
                await stream.FlushAsync().ConfigureAwait(false);
                return true;
            }
            catch (Exception ex) when (ex is IOException or SocketException)
            {
                Log.Error($"Sending data to Zebra device {ipAddress} failed", ex);
                return false;
            }
        }

        public void Dispose()
        {
            client.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
