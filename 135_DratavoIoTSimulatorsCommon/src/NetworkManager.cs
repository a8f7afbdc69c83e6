using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Dratavo.IoT.Simulators.Common;

/// <summary>
/// Hands out sequential IP addresses and numbered host names. Both counters are static, so every
/// instance shares them and a new instance resets them.
/// </summary>
public class NetworkManager
{
    //Thread-Safety Features
    private static readonly object lockObjectIp = new object();
    private static readonly object lockObjectFqdn = new object();
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
    private string FqdnPrefix { get; set; }
    private string FqdnSuffix { get; set; }
    private string IpStart { get; set; }   // IP address only has to be unique therefore it can be incremented with no limit
    private static int countIp { get; set; }
    private static int countFqdn { get; set; }
    /// <summary>
    /// Numbered names run from min up to min + max - 1; after that, random names are used.
    /// </summary>
    private int fqdnMax { get; set; }   // FQDNs have a limit in size therefore the range of FQnds is from startFqdn -> New startFqdn + max
    public NetworkManager(string ipStart, string fdnPrefix, string fqdnSuffix, int min, int max)
    {
        // With an invalid IP nothing is set, and later calls will fail on the null values.
        if (IPAddress.TryParse(ipStart, out _))
        {
            IpStart = ipStart;
            FqdnPrefix = fdnPrefix;
            FqdnSuffix = fqdnSuffix;
            countIp = 0;
            countFqdn = min;
            fqdnMax = countFqdn + max;
        }
        else
        {
            Log.Error("Invalid IP address:{S}", ipStart);
        }
    }

    public string GetIpAddress()
    {
        // Convert IP address to uint
        uint baseIp = BitConverter.ToUInt32(IPAddress.Parse(IpStart)
        .GetAddressBytes()
        .Reverse()
        .ToArray(), 0);

        string ip;
        lock (lockObjectIp)
        {
            // GetBytes returns the low byte first, so the bytes are reversed again when building
            // the text.
            byte[] ipBytes = BitConverter.GetBytes(baseIp + countIp);

            // Trim trailing zeroes from the array
            ipBytes = TrimTrailingZeroes(ipBytes);
            // Increment the count for generating unique IP addresses
            countIp++;

            // Convert the IP address bytes back to the standard string representation
            ip = string.Join(".", ipBytes.Reverse());
        }
        return ip;

    }

    public string GetFQDN()
    {
        lock (lockObjectFqdn)
        {
            // Once the numbered range is used up, names fall back to a GUID under the local host
            // name.
            if (countFqdn >= fqdnMax)
            {
                return GetFQDNRandom();
            }
            string fqdn = FqdnPrefix + countFqdn.ToString() + "." + FqdnSuffix;
            countFqdn++;
            return fqdn;
        }
    }

    private string GetFQDNRandom()
    {
        string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;

        var hostName = System.Net.Dns.GetHostName();

        // Only append the domain name if it's not already part of the hostname
        if (!hostName.EndsWith(domainName))
        {
            hostName += "." + domainName;
        }

        // Create a unique subdomain using GUID
        string uniqueSubdomain = Guid.NewGuid().ToString("N");

        return uniqueSubdomain + "." + hostName;
    }

    private static byte[] TrimTrailingZeroes(byte[] array)
    {
        if (array == null || array.Length == 0)
            return array;

        return array.Reverse().SkipWhile(x => x == 0).Reverse().ToArray();
    }

    public void ChangeStartingIpAddress(string ip)
    {
        IpStart = ip;
    }
}
