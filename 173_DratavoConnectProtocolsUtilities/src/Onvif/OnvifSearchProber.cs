#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

using Serilog;

using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif.Models;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Transport;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif
{
    public static class OnvifSearchProber
    {
        public const int MulticastPort = 3702;
        private const string MulticastAddress = "239.255.255.250";
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created once and shared, since every reply is deserialized into the same type.
        /// </summary>
        private static readonly XmlSerializer ProbeDeserializer = new XmlSerializer(typeof(XmlProbeResponse));
        private static readonly XmlReaderSettings ProbeDeserializerSettings = new XmlReaderSettings();
        /// <summary>
        /// Static, so the one-search-at-a-time rule applies across all callers in the process.
        /// </summary>
        private static readonly SemaphoreSlim syncObj = new SemaphoreSlim(1, 1);

        public static async Task<List<DiscoveryDevice>> SearchWithProbeAsync(int timeoutSeconds,
            CancellationToken cancellationToken = default)
        {
            // A zero wait makes a second caller return an empty list at once instead of queueing.
            // An already cancelled token makes WaitAsync throw before the semaphore is taken. The
            // try below is entered only after acquiring it, so Release always matches a successful
            // wait.
            if (!await syncObj.WaitAsync(TimeSpan.Zero, cancellationToken))
            {
                Log.Information("Another ONVIF search task is already in progress");
                return new List<DiscoveryDevice>();
            }

            try
            {
                var udpMulticaster = new UdpMulticaster(
                    "ONVIF",
                    MulticastAddress,
                    MulticastPort
                );

                // The async iterator does no work until UdpMulticaster enumerates it, so the debug
                // message and the message ids are produced at send time.
                var multicastPayloads = CreateMulticastPayloads();

                var multicastResponses = await udpMulticaster.SendMulticastAsync(
                    timeoutSeconds,
                    multicastPayloads,
                    cancellationToken
                );

                var responsesAsDevice = ProcessResponses(multicastResponses);
                // DistinctBy keeps the first device for each sender IP and drops the rest without
                // merging, so the logged response count can exceed the device count; for example,
                // two replies from one camera give ResponsesCount 2 and UniqueDevicesCount 1.
                var devices = responsesAsDevice.DistinctBy(d => d.Address).ToList();

                Log.Information(
                    "Received {ResponsesCount} ONVIF probe match responses with {UniqueDevicesCount} unique devices",
                    multicastResponses.Count,
                    devices.Count
                );

                // The check skips the whole loop when debug logging is off.
                if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                {
                    foreach (var device in devices)
                    {
                        Log.Debug("Discovered device: {DiscoveryDevice}", device);
                    }
                }

                return devices;
            }
            finally
            {
                syncObj.Release();
            }
        }

        private static async IAsyncEnumerable<byte[]> CreateMulticastPayloads()
        {
            Log.Debug("Sending ONVIF probes");

            // Search all
            yield return CreateProbeMessage("tds:Device");
            // Each device type is sent twice, and each copy carries its own message id because
            // CreateProbeMessage makes a new GUID on every call.
            yield return CreateProbeMessage("tds:Device");

            yield return CreateProbeMessage("dn:NetworkVideoTransmitter");
            yield return CreateProbeMessage("dn:NetworkVideoTransmitter");
        }

        private static byte[] CreateProbeMessage(string deviceType)
        {
            // Guid.ToString gives the 36-character hyphenated form, which the template places
            // right after the uuid: prefix.
            var probeMessage = BuildProbeMessage(Guid.NewGuid().ToString(), deviceType);
            return Encoding.UTF8.GetBytes(probeMessage);
        }

        /// <summary>
        /// Lazily yields devices reply by reply. Replies with a null buffer are skipped, and a
        /// reply that fails to parse is logged and contributes nothing.
        /// </summary>
        private static IEnumerable<DiscoveryDevice> ProcessResponses(IEnumerable<UdpReceiveResult> responses)
        {
            foreach (var response in responses)
            {
                IEnumerable<DiscoveryDevice> devices = [];
                if (response.Buffer != null)
                {
                    try
                    {
                        // ToList forces deserialization, scope parsing and splitting to happen
                        // inside the try, so their exceptions are caught here. C# allows no yield
                        // return inside a try block that has a catch, which is why the devices are
                        // yielded afterwards.
                        devices = GetDevicesFromResponse(
                            DeserializeResponse(
                                Encoding.UTF8.GetString(response.Buffer)
                            ),
                            response.RemoteEndPoint
                        ).ToList();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error occurred when processing probe match responses");
                    }

                    foreach (var device in devices)
                    {
                        yield return device;
                    }
                }
            }
        }

        private static string BuildProbeMessage(string messageId, string deviceType)
        {
            var context = new ProbeMessageContext { MessageId = messageId, DeviceType = deviceType };
            // The length must equal the three templates plus both inserted strings, because
            // string.Create allocates exactly that many characters and the callback fills them end
            // to end. With a 36-character id and "tds:Device", that is the templates' total plus
            // 46.
            var length = ProbeMessageContext.ProbeMessageTemplate1.Length +
                         ProbeMessageContext.ProbeMessageTemplate2.Length +
                         ProbeMessageContext.ProbeMessageTemplate3.Length +
                         context.MessageId.Length +
                         context.DeviceType.Length;

            // The context is passed as state, so the callback reads the id and type without
            // capturing locals. position advances by each piece's length so the next copy starts
            // right after it.
            return string.Create(length, context, (chars, state) =>
            {
                var position = 0;
                ProbeMessageContext.ProbeMessageTemplate1.AsSpan().CopyTo(chars);
                position += ProbeMessageContext.ProbeMessageTemplate1.Length;
                state.MessageId.AsSpan().CopyTo(chars.Slice(position));
                position += state.MessageId.Length;
                ProbeMessageContext.ProbeMessageTemplate2.AsSpan().CopyTo(chars.Slice(position));
                position += ProbeMessageContext.ProbeMessageTemplate2.Length;
                state.DeviceType.AsSpan().CopyTo(chars.Slice(position));
                position += state.DeviceType.Length;
                ProbeMessageContext.ProbeMessageTemplate3.AsSpan().CopyTo(chars.Slice(position));
            });
        }

        /// <summary>
        /// Uses the shared default reader settings; malformed XML makes Deserialize throw, and
        /// ProcessResponses catches that.
        /// </summary>
        private static XmlProbeResponse DeserializeResponse(string xml)
        {
            using var stringReader = new StringReader(xml);
            using var reader = XmlReader.Create(stringReader, ProbeDeserializerSettings);
            return (XmlProbeResponse)ProbeDeserializer.Deserialize(reader)!;
        }

        /// <summary>
        /// Builds one device per ProbeMatch. Address comes from the UDP sender rather than from
        /// XAddrs, and Model and Name come from the hardware and name scopes. MacAddress, Serial
        /// and HttpsAvailable keep their defaults.
        /// </summary>
        private static IEnumerable<DiscoveryDevice> GetDevicesFromResponse(XmlProbeResponse response,
            IPEndPoint remoteEndpoint) =>
            from probeMatch in response.Body.ProbeMatches
            select new DiscoveryDevice
            {
                Address = remoteEndpoint.Address,
                XAddresses = ConvertToList(probeMatch.XAddrs),
                Types = ConvertToList(probeMatch.Types),
                Model = GetValueFromScopes(probeMatch.Scopes, "hardware"),
                Name = GetValueFromScopes(probeMatch.Scopes, "name")
            };

        /// <summary>
        /// Split with no arguments splits on any whitespace character and keeps empty entries, so
        /// "a  b" yields "a", "" and "b".
        /// </summary>
        private static IEnumerable<string> ConvertToList(string spacedListString)
        {
            foreach (var str in spacedListString.Split())
            {
                yield return str.Trim();
            }
        }

        private static string GetValueFromScopes(string scopes, string scopeName)
        {
            // Takes the text after "scopeName/" lazily, up to the next space or the end. For example, scopes
            // "x/hardware/AB%20C y/name/Cam " with scopeName "hardware" give "AB C" after URL
            // decoding. No match gives an empty string.
            var pattern = $@"(?<={scopeName}/).*?(?= |$)";
            // scopeName goes into the pattern as is, and the lookbehind is not tied to the start
            // of a segment, so the first occurrence of scopeName plus a slash anywhere in the text
            // is used. The one-second timeout makes a slow match throw RegexMatchTimeoutException,
            // which reaches the catch in ProcessResponses.
            var regEx = new Regex(pattern, RegexOptions.None, TimeSpan.FromSeconds(1));
            var match = regEx.Match(scopes);

            // A plus sign also decodes to a space.
            return WebUtility.UrlDecode(match.Value);
        }

        /// <summary>
        /// Carries the two values spliced between the three template pieces. The first piece ends
        /// with the uuid: prefix of MessageID, the second ends with the opening Types tag, and the
        /// third closes the envelope.
        /// </summary>
        private struct ProbeMessageContext
        {
            public const string ProbeMessageTemplate1 = "\r\n            <?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n            <Envelope xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\"\r\n                xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\"\r\n                xmlns=\"http://www.w3.org/2003/05/soap-envelope\">\r\n                <Header>\r\n                    <wsa:MessageID xmlns:wsa=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\">uuid:";

            public const string ProbeMessageTemplate2 = "</wsa:MessageID>\r\n                    <wsa:To xmlns:wsa=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</wsa:To>\r\n                    <wsa:Action xmlns:wsa=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</wsa:Action>\r\n                </Header>\r\n                <Body>\r\n                    <Probe xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n                        xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"\r\n                        xmlns=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\">\r\n                        <Types>";

            public const string ProbeMessageTemplate3 = "</Types>\r\n                        <Scopes />\r\n                    </Probe>\r\n                </Body>\r\n            </Envelope>";

            /// <summary>
            /// As struct members these start as null; BuildProbeMessage sets both before reading
            /// their lengths.
            /// </summary>
            public string MessageId { get; set; }

            public string DeviceType { get; set; }
        }
    }
}
