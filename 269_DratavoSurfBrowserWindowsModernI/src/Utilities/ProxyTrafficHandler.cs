using System;
using System.Buffers;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Service;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities;

/// <summary>
/// Relays bytes between client and server connections. In ERG mode over plain HTTP, outgoing data
/// is encrypted and incoming data decrypted through ICryptoService.
/// </summary>
internal sealed class ProxyTrafficHandler : IProxyTrafficHandler
{
    private const int BufferSize = 8192;
    private const string ClientToServerDirection = "ClientToServer";
    private const string ServerToClientDirection = "ServerToClient";
    private readonly ICryptoService _cryptoService;
    private readonly ITraceLogger _logger;

    public ProxyTrafficHandler(ITraceLogger logger,
        ICryptoService cryptoService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
    }

    /// <summary>
    ///     Handles bidirectional communication between client and server streams
    /// </summary>
    /// <param name="clientStream">The client network stream</param>
    /// <param name="serverStream">The server network stream</param>
    /// <param name="cancellationToken">Allows cancellation of the operation</param>
    /// <returns>Task representing the async operation</returns>
    public async Task ProcessBidirectionalCommunicationAsync(NetworkStream clientStream, NetworkStream serverStream,
        bool isErg, bool isHttps, CancellationToken cancellationToken)
    {
        // The linked source lets this method stop both pumps while still honouring the caller's
        // token.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        // Start bidirectional communication
        var clientToServerTask = ReadAndWriteAsync(
            clientStream,
            serverStream,
            (buffer, bytesRead) =>
            {
                // Data passes through unchanged unless isErg is set and isHttps is not.
                if (!isErg || isHttps)
                {
                    return CopyBuffer(buffer, bytesRead);
                }

                // No token is prepended here, because appendGuid is passed as false.
                return TransformBuffer(buffer, bytesRead);
            },
            ClientToServerDirection,
            linkedCts.Token);

        var serverToClientTask = ReadAndWriteAsync(
            serverStream,
            clientStream,
            (buffer, bytesRead) =>
            {
                if (!isErg || isHttps)
                {
                    return CopyBuffer(buffer, bytesRead);
                }

                // Each read is decrypted on its own; ReadyForDecrypt keeps no state between calls.
                return DecryptResponseBuffer(buffer, bytesRead);
            },
            ServerToClientDirection,
            linkedCts.Token);

        // Wait for either task to complete
        await Task.WhenAny(clientToServerTask, serverToClientTask).ConfigureAwait(false);

        // Cancel the other operation
        linkedCts.Cancel();

        // When one direction ends, the other is cancelled. Awaiting both makes sure each pooled
        // buffer is returned before this method completes.
        try
        {
            // Wait for both tasks to complete, but handle cancellation exceptions
            await Task.WhenAll(clientToServerTask, serverToClientTask).ConfigureAwait(false);
        }
        catch (OperationCanceledException ex)
        {
            _logger.Error($"Bidirectional communication cancelled: {ex}");
        }
        catch (Exception ex)
        {
            _logger.Error($"Bidirectional communication error: {ex}");
        }
    }

    /// <summary>
    ///     Reads data from one stream and writes it to another stream with optional transformation
    /// </summary>
    private async Task ReadAndWriteAsync(
        NetworkStream readStream,
        NetworkStream writeStream,
        Func<byte[], int, byte[]> transform,
        string direction,
        CancellationToken cancellationToken)
    {
        // The rented array may be larger than 8192 bytes; reads use its full length.
        var buffer = ArrayPool<byte>.Shared.Rent(BufferSize);
        try
        {
            try
            {
                int bytesRead;
                // A read of 0 bytes means the peer closed the connection, which ends the loop.
                while ((bytesRead = await readStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)
                           .ConfigureAwait(false)) > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Apply transformation to data if needed
                    var transformedData = transform(buffer, bytesRead);

                    // Write to destination stream
                    await writeStream.WriteAsync(transformedData, 0, transformedData.Length, cancellationToken)
                        .ConfigureAwait(false);
                    // Flushing after every chunk forwards data without waiting for more input.
                    await writeStream.FlushAsync(cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Errors, cancellation included, are logged here and not rethrown.
                _logger.Error($"Error in {direction} communication: {ex}");
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    /// <summary>
    ///     Transforms buffer data by encrypting it before sending
    /// </summary>
    private byte[] TransformBuffer(byte[] buffer, int bytesRead)
    {
        // Copy out of the rented array, since it is overwritten by the next read and goes back to
        // the shared pool. Only the first bytesRead bytes are valid.
        var data = new byte[bytesRead];
        Buffer.BlockCopy(buffer, 0, data, 0, bytesRead);
        return _cryptoService.ReadyForEncrypt(data, ErgSettingsProvider.Token, false);
    }

    /// <summary>
    ///     Decrypts response buffer data before sending to client
    /// </summary>
    private byte[] DecryptResponseBuffer(byte[] buffer, int bytesRead)
    {
        var data = new byte[bytesRead];
        Buffer.BlockCopy(buffer, 0, data, 0, bytesRead);
        return _cryptoService.ReadyForDecrypt(data);
    }

    /// <summary>
    ///     Copies buffer data without modification
    /// </summary>
    private byte[] CopyBuffer(byte[] buffer, int bytesRead)
    {
        var data = new byte[bytesRead];
        Buffer.BlockCopy(buffer, 0, data, 0, bytesRead);
        return data;
    }
}
