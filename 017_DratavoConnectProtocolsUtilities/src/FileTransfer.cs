/*
 * Copies a file's bytes to a connected socket, or a socket's bytes into a file, in 4096-byte
 * chunks until a read returns zero. Sending goes through a buffered stream that is flushed at the
 * end. Receiving ends only when the peer closes its side, since a zero-byte read is the only stop
 * signal.
 */
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
	public class FileTransfer
	{
		private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

		public static async Task SendFile(FileInfo file, Socket socket)
		{
			// Starting at -1 rather than 0 lets the loop run its first read.
			int numBytesRead = -1;
			var buffer = new byte[4096];

			using var networkStream = new BufferedStream(new NetworkStream(socket));
			using var fileStream = file.OpenRead();

			while (numBytesRead != 0)
			{
				numBytesRead = fileStream.Read(buffer, 0, buffer.Length);
				// The final zero-byte read still reaches this write, which then writes nothing
				// before the loop ends.
				networkStream.Write(buffer, 0, numBytesRead);
				Log.Debug($"Copied {numBytesRead}");
			}

			// Pushes any bytes still held by the BufferedStream onto the socket.
			await networkStream.FlushAsync().ConfigureAwait(false);
		}

		public static async Task ReceiveFile(Socket socket, FileInfo file)
		{
			int numBytesRead = -1;
			var buffer = new byte[4096];

			// FileMode.Create truncates an existing file, so no old bytes remain past the received length.
			using var fileStream = file.Open(FileMode.Create, FileAccess.Write);
			using var networkStream = new NetworkStream(socket);

			while (numBytesRead != 0)
			{
				numBytesRead = networkStream.Read(buffer, 0, buffer.Length);
				fileStream.Write(buffer, 0, numBytesRead);
				Log.Debug($"Copied {numBytesRead}");
			}

			await networkStream.FlushAsync().ConfigureAwait(false);
		}
	}
}
