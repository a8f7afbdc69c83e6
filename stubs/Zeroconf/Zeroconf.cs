// Stands in for the Zeroconf package (not served): ZeroconfResolver.BrowseDomainsAsync/ResolveAsync as the Connect
// network locator (173) calls them, over a plain mDNS query (RFC 6762/6763) on UDP multicast 224.0.0.251:5353.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zeroconf
{
    public interface IService
    {
        string Name { get; }
        int Port { get; }
        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }

    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string IPAddress { get; }
        IReadOnlyList<string> IPAddresses { get; }
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    public class BrowseDomainsOptions
    {
        public TimeSpan ScanTime { get; set; } = TimeSpan.FromSeconds(2);
    }

    public static class ZeroconfResolver
    {
        private const string ServicesQuery = "_services._dns-sd._udp.local.";

        /// <summary>Every service type the network advertises (key) with the hosts answering for it.</summary>
        public static async Task<ILookup<string, string>> BrowseDomainsAsync(BrowseDomainsOptions options = null, Action<string, string> callback = null, CancellationToken cancellationToken = default)
        {
            var pairs = new List<(string Type, string Host)>();
            foreach (var (answer, from) in await QueryAsync([ServicesQuery], (options ?? new BrowseDomainsOptions()).ScanTime, 1, 0, cancellationToken))
            {
                foreach (var ptr in answer.Where(r => r.Type == 12 && Same(r.Name, ServicesQuery)))
                {
                    pairs.Add((ptr.Target, from.ToString()));
                    callback?.Invoke(ptr.Target, from.ToString());
                }
            }
            return pairs.Distinct().ToLookup(p => p.Type, p => p.Host);
        }

        /// <summary>The hosts announcing any of the service types, one per host with its services and TXT properties.</summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime = default, int retries = 2, int retryDelayMilliseconds = 2000,
                                                                             Action<IZeroconfHost> callback = null, CancellationToken cancellationToken = default)
        {
            var types = protocols.ToList();
            var hosts = new Dictionary<string, Host>();
            foreach (var (records, from) in await QueryAsync(types, scanTime == default ? TimeSpan.FromSeconds(2) : scanTime, retries, retryDelayMilliseconds, cancellationToken))
            {
                foreach (var ptr in records.Where(r => r.Type == 12 && types.Any(t => Same(t, r.Name))))
                {
                    var srv = records.FirstOrDefault(r => r.Type == 33 && Same(r.Name, ptr.Target));
                    var addresses = records.Where(r => r.Type == 1 && (srv == null || Same(r.Name, srv.Target))).Select(r => r.Target).ToList();
                    if (addresses.Count == 0)
                    {
                        addresses.Add(from.ToString());
                    }
                    if (!hosts.TryGetValue(addresses[0], out var host))
                    {
                        var instance = ptr.Target.EndsWith("." + ptr.Name, StringComparison.OrdinalIgnoreCase) ? ptr.Target[..^(ptr.Name.Length + 1)] : ptr.Target;
                        hosts[addresses[0]] = host = new Host { DisplayName = instance, IPAddress = addresses[0], IPAddresses = addresses };
                    }
                    var txt = records.Where(r => r.Type == 16 && Same(r.Name, ptr.Target)).Select(r => (IReadOnlyDictionary<string, string>)r.Properties).ToList();
                    if (txt.Count == 0)
                    {
                        txt.Add(new Dictionary<string, string>());
                    }
                    host.Services[ptr.Name] = new Service { Name = ptr.Name, Port = srv?.Port ?? 0, Properties = txt };
                }
            }
            foreach (var host in hosts.Values)
            {
                callback?.Invoke(host);
            }
            return hosts.Values.ToList();
        }

        private static bool Same(string a, string b) => string.Equals(a.TrimEnd('.'), b.TrimEnd('.'), StringComparison.OrdinalIgnoreCase);

        /// <summary>Sends a PTR query for the names (retries times) and gathers the records of every answer until scanTime ends.</summary>
        private static async Task<List<(List<Record> Records, IPAddress From)>> QueryAsync(IList<string> names, TimeSpan scanTime, int retries, int retryDelayMilliseconds, CancellationToken cancellationToken)
        {
            var results = new List<(List<Record>, IPAddress)>();
            using var client = new UdpClient(AddressFamily.InterNetwork);
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // The socket is bound to a random port rather than 5353 and joins no multicast group.
            // Under mDNS, a query from a port other than 5353 is treated as a one-shot query, and
            // responders answer it by unicast to that port, which is the only kind of reply this
            // socket receives. The Zeroconf package listens on 5353 and sends on each network
            // interface; this stub sends through the default interface only.
            client.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
            client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 255);
            var query = BuildQuery(names);
            var target = new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353);
            using var scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            scan.CancelAfter(scanTime);
            var sender = Task.Run(async () =>
            {
                for (int i = 0; i < Math.Max(1, retries) && !scan.IsCancellationRequested; i++)
                {
                    try { await client.SendAsync(query, query.Length, target); } catch (SocketException) { }
                    await Task.Delay(retryDelayMilliseconds, scan.Token).ContinueWith(_ => { });
                }
            });
            try
            {
                while (true)
                {
                    var received = await client.ReceiveAsync(scan.Token);
                    try
                    {
                        results.Add((Parse(received.Buffer), received.RemoteEndPoint.Address));
                    }
                    catch (Exception e) when (e is IndexOutOfRangeException or ArgumentException)
                    {
                        // a malformed packet is skipped
                    }
                }
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
            }
            await sender;
            return results;
        }

        private static byte[] BuildQuery(IList<string> names)
        {
            var packet = new List<byte> { 0, 0, 0, 0, (byte)(names.Count >> 8), (byte)names.Count, 0, 0, 0, 0, 0, 0 };
            foreach (var name in names)
            {
                foreach (var label in name.TrimEnd('.').Split('.'))
                {
                    var bytes = Encoding.UTF8.GetBytes(label);
                    packet.Add((byte)bytes.Length);
                    packet.AddRange(bytes);
                }
                packet.AddRange(new byte[] { 0, 0, 12, 0, 1 }); // root, type PTR, class IN
            }
            return packet.ToArray();
        }

        private sealed class Record
        {
            public string Name;
            public int Type;
            public string Target;
            public int Port;
            public Dictionary<string, string> Properties;
        }

        private static List<Record> Parse(byte[] data)
        {
            int offset = 12;
            int questions = data[4] << 8 | data[5];
            int records = (data[6] << 8 | data[7]) + (data[8] << 8 | data[9]) + (data[10] << 8 | data[11]);
            for (int i = 0; i < questions; i++)
            {
                ReadName(data, ref offset);
                offset += 4;
            }
            var list = new List<Record>();
            for (int i = 0; i < records; i++)
            {
                var record = new Record { Name = ReadName(data, ref offset), Type = data[offset] << 8 | data[offset + 1] };
                int length = data[offset + 8] << 8 | data[offset + 9];
                offset += 10;
                int start = offset;
                switch (record.Type)
                {
                    case 1:
                        record.Target = new IPAddress(data.AsSpan(start, 4)).ToString();
                        break;
                    case 12:
                        record.Target = ReadName(data, ref start);
                        break;
                    case 33:
                        record.Port = data[start + 4] << 8 | data[start + 5];
                        start += 6;
                        record.Target = ReadName(data, ref start);
                        break;
                    case 16:
                        record.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (int p = start; p < offset + length;)
                        {
                            var entry = Encoding.UTF8.GetString(data, p + 1, data[p]);
                            p += data[p] + 1;
                            var eq = entry.IndexOf('=');
                            if (entry.Length > 0)
                            {
                                record.Properties[eq < 0 ? entry : entry[..eq]] = eq < 0 ? string.Empty : entry[(eq + 1)..];
                            }
                        }
                        break;
                }
                offset += length;
                list.Add(record);
            }
            return list;
        }

        private static string ReadName(byte[] data, ref int offset)
        {
            var labels = new List<string>();
            int position = offset;
            bool jumped = false;
            for (int hops = 0; hops < 64; hops++)
            {
                int length = data[position];
                if (length == 0)
                {
                    if (!jumped) offset = position + 1;
                    return string.Join(".", labels) + ".";
                }
                if ((length & 0xC0) == 0xC0)
                {
                    if (!jumped) offset = position + 2;
                    jumped = true;
                    position = (length & 0x3F) << 8 | data[position + 1];
                    continue;
                }
                labels.Add(Encoding.UTF8.GetString(data, position + 1, length));
                position += length + 1;
            }
            throw new ArgumentException("DNS name compression loop");
        }

        private sealed class Host : IZeroconfHost
        {
            public string DisplayName { get; set; }
            public string IPAddress { get; set; }
            public IReadOnlyList<string> IPAddresses { get; set; }
            public Dictionary<string, IService> Services { get; } = new();
            IReadOnlyDictionary<string, IService> IZeroconfHost.Services => Services;
        }

        private sealed class Service : IService
        {
            public string Name { get; set; }
            public int Port { get; set; }
            public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; set; }
        }
    }
}
