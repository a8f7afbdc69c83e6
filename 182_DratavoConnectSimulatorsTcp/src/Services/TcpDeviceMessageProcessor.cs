using System.Buffers;
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;

using Serilog;

using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Tcp.TcpServer;

namespace Dratavo.Connect.Simulators.Tcp.Services;

/// <summary>
/// When a TCP message is processed this class is responsible for reassembling TCP messages
/// as well as sending and receiving.
/// </summary>
/// <remarks>
/// Initializes a new instance of the <see cref="TcpDeviceMessageProcessor"/> class.
/// </remarks>
/// <param name="stateStore">State store for simulated devices.</param>
/// <param name="inboundMessageBus">The message bus for inbound messages.</param>
public class TcpDeviceMessageProcessor(IDeviceStateStore stateStore, InboundTcpDeviceMessageBus inboundMessageBus)
{
    /// <summary>
    /// Maximum size of a single framed message.
    /// </summary>
    public const int MaxMessageBytes = 512 * 1024;

    /// <summary>
    /// Maximum number of bytes buffered per device without a complete frame.
    /// </summary>
    public const int MaxBufferedBytes = 1024 * 1024;

    /// <summary>
    /// Cancelling this token ends the read loop in ProcessInboundAsync, whose finally block then
    /// returns every pooled buffer.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// One reassembly buffer per device ID, so bytes from different connections never mix into one
    /// line.
    /// </summary>
    private readonly ConcurrentDictionary<string, ReassemblyState> states = new();
    private Task _processing;

    /// <remarks>
    /// State to manage TCP's framing and fragmentation.
    /// </remarks>
    private sealed class ReassemblyState : IDisposable
    {
        /// <summary>
        /// Rented buffers may be larger than asked for; Count, not Buffer.Length, marks how many
        /// bytes hold data.
        /// </summary>
        public byte[] Buffer = ArrayPool<byte>.Shared.Rent(4096);
        public int Count;

        /// <summary>
        /// Grows by doubling from the current length, e.g. 4096 bytes needing 10000 becomes 16384;
        /// checked makes an overflow throw instead of wrapping.
        /// </summary>
        public void EnsureCapacity(int needed)
        {
            if (Buffer.Length >= needed)
            {
                return;
            }

            var newSize = Math.Max(Buffer.Length, 1);

            while (newSize < needed)
            {
                newSize = checked(newSize * 2);
            }

            var newBuf = ArrayPool<byte>.Shared.Rent(newSize);

            // Only the first Count bytes are copied, since the rest of the old array holds no
            // pending data.
            System.Buffer.BlockCopy(Buffer, 0, newBuf, 0, Count);
            ArrayPool<byte>.Shared.Return(Buffer);
            Buffer = newBuf;
        }


        /// <summary>
        /// After Dispose the buffer is empty, so a late EnsureCapacity would rent a fresh array
        /// rather than touch the returned one.
        /// </summary>
        public void Dispose()
        {
            ArrayPool<byte>.Shared.Return(Buffer);
            Buffer = Array.Empty<byte>();
            Count = 0;
        }
    }

    /// <summary>
    /// Set up queue processing for inbound messages from physical ZT411 TCP printers.
    /// </summary>
    public void Initialize()
    {
        // The loop is started before disconnect events are wired, so state removal can race with
        // the loop's GetOrAdd on the concurrent dictionary.
        _processing = Task.Run(ProcessInboundAsync);
        inboundMessageBus.OnDisconnected += OnDeviceDisconnected;
    }

    /// <summary>
    /// Stops processing inbound messages.
    /// </summary>
    public void Stop() => _cts.Cancel();

    /// <summary>
    /// Process inbound messages from the message bus.
    /// </summary>
    /// <remarks>
    /// Handles asynchronous processing to hopefully remove bottlenecks in message processing.
    /// </remarks>
    /// <returns>
    /// The async task to await.
    /// </returns>
    public async Task ProcessInboundAsync()
    {
        try
        {
            await foreach (var msg in inboundMessageBus.Reader.ReadAllAsync(_cts.Token))
            {
                // Disposing the message returns its pooled bytes once they have been copied into
                // the device buffer.
                using (msg)
                {
                    // A failure on one chunk is logged and the loop moves on to the next message
                    // instead of stopping every device.
                    try
                    {
                        var st = states.GetOrAdd(msg.DeviceId, _ => new ReassemblyState());

                        lock (st)
                        {
                            AppendBytes(st, msg.Bytes, msg.Length);
                            ProcessCompleteLines(msg.DeviceId, st);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Issue occurred when processing input TCP chunk");
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Called when stopping the channel reader.
        }
        catch (Exception e)
        {
            Log.Error(e, "Issue occurred when processing input TCP messages");
        }
        finally
        {
            // Runs on cancel or fatal error so that no rented buffer stays out of the pool.
            foreach (var kvp in states)
            {
                kvp.Value.Dispose();
            }
            states.Clear();
        }
    }

    private static void AppendBytes(ReassemblyState st, byte[] src, int len)
    {
        // When the limit would be passed, all pending bytes are discarded and at most
        // MaxBufferedBytes of the new chunk are kept, e.g. a 1.5 MB chunk keeps only its first 1
        // MB.
        if (st.Count + len > MaxBufferedBytes)
        {
            // Evict some shit because too many incomplete lines due to ignored messages.
            // (There aren't well defined message formats so hence why). 
            Log.Warning("Device exceeded MaxBufferedBytes without framing; dropping buffered data. Buffered={Buffered} Incoming={Incoming}"
                , st.Count, len);
            st.Count = 0;

            if (len > MaxBufferedBytes)
            {
                len = MaxBufferedBytes;
            }
        }

        st.EnsureCapacity(st.Count + len);
        Buffer.BlockCopy(src, 0, st.Buffer, st.Count, len);
        st.Count += len;
    }

    // Strict decoder so we can skip invalid bytes/frames
    private static readonly UTF8Encoding Utf8Strict = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    /// <summary>
    /// Splits the buffer on '\n', answers each complete line, then moves any unfinished tail to the
    /// front for the next chunk.
    /// </summary>
    private void ProcessCompleteLines(string deviceId, ReassemblyState st)
    {
        var start = 0;
        // These flags cover one call only, so the error fallback is decided per received chunk,
        // not per line.
        var sentResponseValue = false;

        var sentErrorResponse = false;

        // Bytes after the last '\n' are left in the buffer as a partial line.
        for (var i = 0; i < st.Count; i++)
        {
            if (st.Buffer[i] != (byte)'\n')
            {
                continue;
            }

            // Valid message or not. Either way move the pointer forwards.
            var len = i - start;

            // Exclude the \n along with the \r.
            // "\r\n" -> "\n"
            if (len > 0 && st.Buffer[start + len - 1] == (byte)'\r')
            {
                len--;
            }

            // Blank lines, including a lone "\r\n", are skipped without a reply.
            if (len == 0)
            {
                start = i + 1;
                continue;
            }

            // A line over MaxMessageBytes is dropped whole, but start still moves past it so later
            // lines in the buffer are still read.
            if (len > MaxMessageBytes)
            {
                Log.Warning("Dropping overlong message from device {DeviceId}: {Len} bytes", deviceId, len);
                start = i + 1;
                continue;
            }

            string msg;
            try
            {
                msg = Utf8Strict.GetString(st.Buffer, start, len);
            }
            catch (DecoderFallbackException)
            {
                Log.Warning("Invalid UTF-8 message from device {DeviceId}; dropping frame ({Len} bytes)"
                    , deviceId, len);
                start = i + 1;

                continue;
            }

            // Skip error responses until all valid responses have been sent.
            var (isValidResponse, message) = HandleMessage(deviceId, msg);

            // Known replies are sent at once, one per line; "ERROR" results are only counted and
            // decide the fallback below.
            if (isValidResponse)
            {
                if (message.Equals(errorResponseText))
                {
                    sentErrorResponse = true;
                }
                else
                {
                    // Valid response text.
                    sentResponseValue = true;

                    // Send response over TCP channel for device.
                    SendTcpResponse(deviceId, message);
                }
            }

            start = i + 1;
        }

        // The unread tail is shifted down to index 0 so the next append continues right after it;
        // a tail of zero just empties the buffer.
        if (start > 0) // Remove messages that were processed.
        {
            var tail = st.Count - start;
            if (tail > 0)
            {
                Buffer.BlockCopy(st.Buffer, start, st.Buffer, 0, tail);
            }
            st.Count = tail;
        }

        // Send error if there were no other response values sent and an error was raised for a given message.
        if (!sentResponseValue && sentErrorResponse)
        {
            SendTcpResponse(deviceId, "Error: Could not Perform Action ");
        }
    }

    /// <summary>
    /// Send responses to the given device that requested information. So we can simulate phyiscal actions.
    /// </summary>
    /// <param name="deviceId">The ID of the device to send a response to.</param>
    /// <param name="message">The message to send.</param>
    protected virtual void SendTcpResponse(string deviceId, string message)
    {
        // A device missing from the store is logged and the reply dropped, so line processing
        // still goes on.
        var tcpDevice = stateStore.GetTcpDevice(deviceId);

        if (tcpDevice != null)
        {
            tcpDevice.TcpServer.Send(message);
        }
        else
        {
            Log.Error("Could not find TCP device with ID {DeviceId} to respond", deviceId);
        }
    }

    /////////////////////////////
    // Message processing helpers

    private static string registrationResponse = @"{""device.unique_id"":""$$deviceId$$"",""device.product_name"":""$$deviceModel$$""}".Replace("$$deviceModel$$", "ZT411");
    /// <summary>
    /// Each request is answered by swapping in the requesting device ID; the model and IP
    /// placeholders are filled once when the type loads.
    /// </summary>
    private static string discoveryResponse = "{\r\n  \"appl.name\":\"V92.20.1Z\",\r\n  \"device.unique_id\":\"$$deviceId$$\",\r\n  \"device.zuid\":\"$$deviceId$$-zuid\",\r\n  \"device.product_name\":\"$$deviceModel$$\",\r\n  \"device.friendly_name\":\"99J224403145\",\r\n  \"device.company_name\":\"Zebra Technologies\",\r\n  \"interface.network.active.ip_addr\":\"$$ipAddress$$\"\r\n}".Replace("$$deviceModel$$", "ZT411").Replace("$$ipAddress$$", "127.0.0.1");

    private const string errorResponseText = "ERROR";

    /// <summary>
    /// Requests are compared as exact strings after minifying, so key order and values must match
    /// this text.
    /// </summary>
    private const string registrationRequest = @"{""device.unique_id"":null,""device.product_name"":null}";
    private const string discoveryRequest =
        @"{""appl.name"":null,""device.unique_id"":null,""device.zuid"":null,""device.product_name"":null,""device.friendly_name"":null,""device.company_name"":null,""interface.network.active.ip_addr"":null}";

    private static JsonSerializerOptions SerializerOptionsNoSpaces = new JsonSerializerOptions
    {
        WriteIndented = false
    };

    /// <summary>
    /// Method to process a message from the given device and return a potential response.
    /// </summary>
    /// <remarks>
    /// Since we're handling the TCP protocol as described by <see href="https://www.zebra.com/content/dam/zebra_new_ia/en-us/manuals/printers/industrial-mobile-printers/ztc-comm-fw-programmer-guide-en-us.pdf">The Zebra Documentation</see>.
    /// But you know, these devices don't operate perfectly excatly to those spec. Sigh.
    /// </remarks>
    /// <param name="deviceId">The ID of the device that issued the given message.</param>
    /// <param name="msg">The string content sent by the device.</param>
    /// <returns>The response text to send.</returns>
    protected virtual (bool isValidResponse, string responseValue) HandleMessage(string deviceId, string msg)
    {
        /* Example messages from the arm device.
         * The way it is actually sent:
         * {}{"device.unique_id":null,"device.product_name":null}
         * {}{"appl.name":null,"device.unique_id":null,"device.zuid":null,"device.product_name":null,"device.friendly_name":null,"device.company_name":null,"interface.network.active.ip_addr":null}
         * ! U1 setvar "device.languages" "zpl"
         * ! U1 getvar "device.languages" "zpl"
         * ! U1 getvar "device.friendly_name"
         * ! U1 getvar "device.host_status"
         * ! U1 do "file.type" "\RAM\init.bas"
         * ! U1 getvar "device.model_name"
         * ! U1 getvar "device.model_info"
         * ! U1 getvar "device.product_name"
         * ! U1 getvar "device.unique_id"
         * ! U1 getvar "device.zuid"
         * ! U1 getvar "appl.title"
         * ! U1 getvar "appl.name"
         * ! U1 setvar "appl.title" "Zebra ZPL"
         * ! U1 getvar "appl.name"
         * ! U1 getvar "device.bluetooth.max_spp_conns"
         * ! U1 getvar "device.unique_id"
         * ^XA
         * ^FT0,23^A0N,23,23^FH^FDZebra Technologies ZTC ZT420-203dpi-ZPL^FS
         * ^FT0,50^A0N,23,23^FH^FDDevice ID: 99J221406632^FS
         * ^FT0,77^A0N,23,23^FH^FWNormal^FDIP Address: 192.168.1.88^FS
         * ^FT0,104^A0N,23,23^FH^FWNormal^FDFirmware: V92.20.1Z^FS
         * ^FT0,131^A0N,23,23^FH^FDMAC Address: 00:07:4d:68:26:a8^FS
         * ^FT0,158^A0N,23,23^FH^FWNormal^FDDPI: 200^FS
         * ^FT0,185^A0N,23,23^FH^FWNormal^FDZPL II: Yes^FS
         * ^FT0,212^A0N,23,23^FH^FDEthernet: Yes^FS
         * ^FT0,239^A0N,23,23^FH^FWNormal^FDWLAN: No^FS
         * ^FT0,266^A0N,23,23^FH^FWNormal^FDBluetooth: No^FS
         * ^FT0,293^A0N,23,23^FH^FDNumeric keypad: No^FS
         * ^FT0,320^A0N,23,23^FH^FWNormal^FDFormat Conversion: One-Time^FS
         * ^FT0,347^A0N,23,23^FH^FWNormal^FDPrintmode: Linerless Peel & Present with no backfeed,
         * Cutter/Peeler Installed
         * ^FS
         * ^XZ
         * ! U1 getvar "device.bluetooth.radio_hw_id_string"
         */

        if (msg.StartsWith("{}"))
        {
            // The leading "{}" is stripped and the remaining JSON re-serialized without spaces so
            // formatting differences still match the constants.
            string incomingRequest = MinifyJson(msg.Substring(2));

            if (incomingRequest == registrationRequest)
            {
                var registration = registrationResponse.Replace("$$deviceId$$", deviceId);
                return (true, registration);
            }

            if (incomingRequest == discoveryRequest)
            {
                var discovery = discoveryResponse.Replace("$$deviceId$$", deviceId);
                return (true, discovery);
            }

            // Unknown json discovery
            return (true, incomingRequest);
        }

        // A "! U1 " line that is neither setvar, do nor getvar falls through to the error reply.
        if (msg.StartsWith("! U1 "))
        {
            /* These "! U1" messages are pretty in PDF (lol).
             * So they respond in different ways.
             */
            if (msg.StartsWith(@"! U1 setvar") || msg.StartsWith(@"! U1 do"))
            {
                return (false, null);
            }

            if (msg.StartsWith(@"! U1 getvar"))
            {
                // Every getvar gets the same fixed reply whatever variable is asked for.
                return (true, "30");
            }
        }

        if (msg.StartsWith(@"^XA"))
        {
            // This seems to tell the device that it can ignore further handling of ^XA sequences.
            return (false, null);
        }

        // Not valid/identified response text. Unclear what to do with this request.
        return (true, errorResponseText);
    }

    /// <summary>
    /// On parse failure the original text is returned, so malformed JSON is echoed back as
    /// received.
    /// </summary>
    private static string MinifyJson(string inputJson)
    {
        try
        {
            using var doc = JsonDocument.Parse(inputJson);
            return JsonSerializer.Serialize(doc.RootElement, SerializerOptionsNoSpaces);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error parsing JSON");
            return inputJson;
        }
    }

    /// <summary>
    /// When a device disconnects remove its own state store shit.
    /// </summary>
    /// <param name="deviceId">The device ID that disconnected.</param>
    public void OnDeviceDisconnected(string deviceId)
    {
        // Removing before Dispose keeps the loop from looking up a buffer after it has been
        // returned.
        if (states.Remove(deviceId, out var st))
        {
            lock (st)
            {
                st.Dispose();
            }
        }
    }

    // Serilog Logger
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
}
