/*
 * Runs WS-Discovery for ONVIF devices over a UDP socket supplied by the caller. DiscoverAsync
 * sends SOAP Probe messages to the WS-Discovery multicast group, collects every datagram that
 * arrives until the timeout or cancellation ends the receive loop, then closes the socket. Each
 * collected payload is deserialized as a SOAP ProbeMatches envelope, each match becomes a
 * DiscoveryDevice tagged with the sender's IP, and duplicates are removed through DiscoveryDevice
 * equality. A reply that fails to decode or deserialize is logged and skipped, so the other
 * replies are still used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using Dratavo.IoT.NetStandardCommon.Concurrency;
using Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator.Onvif.Models;

namespace Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator.Onvif
{
    public static class OnvifDiscoveryProber
    {
        /// <summary>
        /// Splits the probe text at the two points where the message ID and the probed device type
        /// are inserted. An instance carries those two values into string.Create as its state.
        /// </summary>
        internal struct ProbeMessageContext
        {
            public const string ProbeMessageTemplate1 = @"
            <?xml version=""1.0"" encoding=""utf-8""?>
            <Envelope xmlns:tds=""http://www.onvif.org/ver10/device/wsdl""
                xmlns:dn=""http://www.onvif.org/ver10/network/wsdl""
                xmlns=""http://www.w3.org/2003/05/soap-envelope"">
                <Header>
                    <wsa:MessageID xmlns:wsa=""http://schemas.xmlsoap.org/ws/2004/08/addressing"">uuid:";

            public const string ProbeMessageTemplate2 = @"</wsa:MessageID>
                    <wsa:To xmlns:wsa=""http://schemas.xmlsoap.org/ws/2004/08/addressing"">urn:schemas-xmlsoap-org:ws:2005:04:discovery</wsa:To>
                    <wsa:Action xmlns:wsa=""http://schemas.xmlsoap.org/ws/2004/08/addressing"">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</wsa:Action>
                </Header>
                <Body>
                    <Probe xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                        xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
                        xmlns=""http://schemas.xmlsoap.org/ws/2005/04/discovery"">
                        <Types>";

            public const string ProbeMessageTemplate3 = @"</Types>
                        <Scopes />
                    </Probe>
                </Body>
            </Envelope>";

            public string MessageId { get; set; }

            public string DeviceType { get; set; }
        }


        /// <summary>
        /// Standard WS-Discovery IPv4 multicast group and port; every probe is sent to this
        /// endpoint.
        /// </summary>
        private const string MulticastAddress = "239.255.255.250";
        public const int MulticastPort = 3702;

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Built once and reused for every reply, because constructing an XmlSerializer for a type
        /// is costly; the reader settings are shared defaults.
        /// </summary>
        private static readonly XmlSerializer probeDeserializer = new XmlSerializer(typeof(XmlProbeResponse));
        private static readonly XmlReaderSettings probeDeserializerSettings = new XmlReaderSettings();

        /// <summary>
        /// timeout is in seconds. Errors from sending the probes reach the caller; once sending
        /// succeeds, the client is closed in the finally block and cannot be reused. External
        /// cancellation returns an empty list, while any other failure during the wait still
        /// processes the replies already collected.
        /// </summary>
        public static async Task<List<DiscoveryDevice>> DiscoverAsync(int timeout, UdpClient client, CancellationToken cancellationToken = default)
        {
            List<UdpReceiveResult> responses = new List<UdpReceiveResult>();

            await SendProbesAsync(client).ConfigureAwait(false);
            try
            {
                Log.Debug("Waiting for ONVIF probe match responses");
                // Timeout and cancellation end the wait either by leaving the loop or as an
                // exception from the receive wait. OperationCanceledException is logged at debug
                // level, anything else as a warning, and in both cases the replies collected so
                // far are kept.
                await WaitForResponsesAsync(timeout, client, cancellationToken, responses).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Debug("ONVIF discovery task is being cancelled");
            }
            catch (Exception ex)
            {
                Log.Warn("Exception occurred when waiting for ONVIF responses", ex);
            }
            finally
            {
                client.Close();
            }

            // Only the caller's token leads here; a plain timeout uses its own token inside
            // WaitForResponsesAsync, so its replies are still processed.
            if (cancellationToken.IsCancellationRequested)
                return new List<DiscoveryDevice>();

            // Distinct compares model, name and address, so one camera answering all four probes,
            // giving four replies, is counted once.
            List<DiscoveryDevice> devices = ProcessResponses(responses).Distinct().ToList();

            Log.Debug($"Received {responses.Count} ONVIF probe match responses with {devices.Count} unique devices");

            foreach (var device in devices)
            {
                Log.Debug(device);
            }

            return devices;
        }

        /// <summary>
        /// Adds each datagram to responses, which belongs to the caller, so replies gathered before
        /// an exception survive it. The timeout source is created here, so the window runs from
        /// this call; for example, timeout 1 gives one second.
        /// </summary>
        private static async Task WaitForResponsesAsync(int timeout, UdpClient client, CancellationToken cancellationToken, List<UdpReceiveResult> responses)
        {
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
            for (;;)
            {
                // Checked before each receive so that a token that fired between datagrams stops
                // the loop without starting another wait.
                if (cts.IsCancellationRequested || cancellationToken.IsCancellationRequested) break;
                var response = await client.ReceiveAsync()
                    .WithCancellationAsync(cts.Token)
                    .WithCancellationAsync(cancellationToken)
                    .ConfigureAwait(false);

                responses.Add(response);
            }
        }

        /// <summary>
        /// Probes for two device types, Device and NetworkVideoTransmitter, are each sent twice,
        /// and each send gets a fresh message ID. The duplicate replies this can cause are removed
        /// later by Distinct.
        /// </summary>
        private static async Task SendProbesAsync(UdpClient client)
        {
            await SendProbeAsync(client, "tds:Device").ConfigureAwait(false);
            await SendProbeAsync(client, "tds:Device").ConfigureAwait(false);
            await SendProbeAsync(client, "dn:NetworkVideoTransmitter").ConfigureAwait(false);
            await SendProbeAsync(client, "dn:NetworkVideoTransmitter").ConfigureAwait(false);
        }

        private static async Task SendProbeAsync(UdpClient client, string deviceType)
        {
            // Guid.ToString() gives the 36-character hyphenated form, which goes right after the
            // template's "uuid:" prefix.
            string probeMessage = BuildProbeMessage(Guid.NewGuid().ToString(), deviceType);
            byte[] probeMessageBytes = Encoding.UTF8.GetBytes(probeMessage);

            var target = new IPEndPoint(IPAddress.Parse(MulticastAddress), MulticastPort);
            await client.SendAsync(probeMessageBytes, probeMessageBytes.Length, target).ConfigureAwait(false);
        }

        /// <summary>
        /// A lazy iterator: nothing is parsed until the caller enumerates it in DiscoverAsync. If a
        /// reply fails in the try, devices stays the empty list and that reply adds nothing. The
        /// yield sits outside the try because C# forbids yield return inside a try that has a
        /// catch.
        /// </summary>
        private static IEnumerable<DiscoveryDevice> ProcessResponses(IEnumerable<UdpReceiveResult> responses)
        {
            foreach (UdpReceiveResult response in responses)
            {
                IEnumerable<DiscoveryDevice> devices = new List<DiscoveryDevice>();
                if (response.Buffer != null)
                {
                    try
                    {
                        // The payload is decoded as UTF-8. The device address is the sender's IP
                        // from the UDP endpoint, not any address in the payload.
                        devices = GetDevicesFromResponse(DeserializeResponse(Encoding.UTF8.GetString(response.Buffer)), response.RemoteEndPoint);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Error occurred when processing probe match responses", e);
                    }

                    foreach (DiscoveryDevice device in devices)
                    {
                        yield return device;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the probe in one allocation. The length is the three template lengths plus both
        /// inserted values, and the callback copies five pieces in order: template 1, ID, template
        /// 2, type, template 3. With a 36-character ID and "tds:Device" (10 characters), the length
        /// is the templates' total plus 46.
        /// </summary>
        private static string BuildProbeMessage(string messageId, string deviceType)
        {
            var probeMessageContext = new ProbeMessageContext
            {
                MessageId = messageId,
                DeviceType = deviceType,
            };

            // The length and the copies must stay in step: a piece added to the callback without
            // adding its length here makes CopyTo overrun the buffer.
            return string.Create(
                ProbeMessageContext.ProbeMessageTemplate1.Length +
                ProbeMessageContext.ProbeMessageTemplate2.Length +
                ProbeMessageContext.ProbeMessageTemplate3.Length +
                probeMessageContext.MessageId.Length +
                probeMessageContext.DeviceType.Length,
                probeMessageContext,
                (chars, state) =>
                {
                    int offset = 0;
                    ProbeMessageContext.ProbeMessageTemplate1.AsSpan().CopyTo(chars);
                    offset += ProbeMessageContext.ProbeMessageTemplate1.Length;
                    state.MessageId.AsSpan().CopyTo(chars.Slice(offset));
                    offset += state.MessageId.Length;
                    ProbeMessageContext.ProbeMessageTemplate2.AsSpan().CopyTo(chars.Slice(offset));
                    offset += ProbeMessageContext.ProbeMessageTemplate2.Length;
                    state.DeviceType.AsSpan().CopyTo(chars.Slice(offset));
                    offset += state.DeviceType.Length;
                    ProbeMessageContext.ProbeMessageTemplate3.AsSpan().CopyTo(chars.Slice(offset));
                });
        }

        /// <summary>
        /// A malformed document, or one that does not match XmlProbeResponse, throws here, and
        /// ProcessResponses catches it.
        /// </summary>
        private static XmlProbeResponse DeserializeResponse(string xml)
        {
            using (var stringReader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader, probeDeserializerSettings))
                {
                    return (XmlProbeResponse)probeDeserializer.Deserialize(xmlReader);
                }
            }
        }

        /// <summary>
        /// Body and ProbeMatches are read when this is called, but the per-match mapping runs
        /// lazily as ProcessResponses enumerates the result. Every device from one reply gets that
        /// reply's sender address.
        /// </summary>
        private static IEnumerable<DiscoveryDevice> GetDevicesFromResponse(XmlProbeResponse response, IPEndPoint remoteEndpoint)
        {
            return response.Body.ProbeMatches.Select((probeMatch) => new DiscoveryDevice
            {
                Address = remoteEndpoint.Address,
                XAddresses = ConvertToList(probeMatch.XAddrs),
                Types = ConvertToList(probeMatch.Types),
                Model = ParseModelFromScopes(probeMatch.Scopes),
                Name = ParseNameFromScopes(probeMatch.Scopes)
            });
        }

        /// <summary>
        /// Split(null) splits on any white-space character, so "tds:Device
        /// dn:NetworkVideoTransmitter" gives two entries. Consecutive spaces give empty entries,
        /// because empty entries are not removed. The iterator is lazy, so the split runs only when
        /// the list is enumerated.
        /// </summary>
        private static IEnumerable<string> ConvertToList(string spacedListString)
        {
            string[] spacedListStringSplit = spacedListString.Split(null);
            foreach (string str in spacedListStringSplit)
                yield return str.Trim();
        }

        /// <summary>
        /// A failed Match has an empty Value, so this returns an empty string, not null, when no
        /// hardware/ segment exists; the first occurrence wins.
        /// </summary>
        private static string ParseModelFromScopes(string scopes)
        {
            // Takes the text after "hardware/" up to the next space or the end. For
            // ".../hardware/X1 .../name/Cam" this gives Model "X1" and Name "Cam".
            return Regex.Match(scopes, "(?<=hardware/).*?(?= |$)").Value;
        }

        /// <summary>
        /// Uses the same lazy pattern as ParseModelFromScopes, keyed on name/. The first occurrence
        /// wins, and no match gives an empty string.
        /// </summary>
        private static string ParseNameFromScopes(string scopes)
        {
            return Regex.Match(scopes, "(?<=name/).*?(?= |$)").Value;
        }
    }
}
