/*
 * Hands out sequential simulated IPv4 addresses and host names. GetIpAddress adds a running
 * counter to the starting address. GetFQDN numbers names upward from min; once max numbered names
 * have been issued, it switches to random GUID names under the local machine's DNS name. Both
 * counters are static, so all instances share them, and each valid construction resets them.
 * Separate locks serialize each counter's increments.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using Serilog;

namespace Dratavo.Connect.Simulators.Common;

public class NetworkManager
{
    private static readonly object lockObjectIp = new();
    private static readonly object lockObjectFqdn = new();
    private string FqdnPrefix;
    private string FqdnSuffix;
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    private string IpStart { get; set; }

    private static int countIp { get; set; }

    private static int countFqdn { get; set; }

    private int fqdnMax {  get; set; }

    public int? Port { get; init; }

    public NetworkManager(string ipStart, string fdnPrefix, string fqdnSuffix, int min, int max, int? port = null)
    {
        Port = port;
        if (IPAddress.TryParse(ipStart, out var ipAdd))
        {
            IpStart = ipStart;
            FqdnPrefix = fdnPrefix;
            FqdnSuffix = fqdnSuffix;
            countIp = 0;
            countFqdn = min;
            // max is the number of numbered names: min 5 and max 3 yield prefix5, prefix6 and
            // prefix7 before random names begin.
            fqdnMax = countFqdn + max;

        }
        else 
        {
            Log.Error("Invalid IP address:{S}", ipStart);
        }
    }

    public string GetIpAddress()
    {

        var byteAddress = BitConverter.ToUInt32(IPAddress.Parse(IpStart).GetAddressBytes().ToArray().Reverse().ToArray(), 0);
        lock (lockObjectIp) 
        {
            var newAddress = BitConverter.GetBytes(byteAddress + countIp);
            newAddress = TrimTrailingZeroes(newAddress);
            countIp ++;
            return string.Join(".", newAddress.ToArray().Reverse());
        }  
    }

    public string GetFQDN()
    {
        lock (lockObjectFqdn) 
        {
            if (countFqdn >= fqdnMax)
            {
                return GetFQDNRandom();
            }
            else 
            {
                var newfqdn = FqdnPrefix + countFqdn.ToString() + "." + FqdnSuffix;
                countFqdn ++;
                return newfqdn;
            }   
        }
    }

    private string GetFQDNRandom() 
    {
        // The fallback name is a 32-digit hex GUID followed by the host name, with the domain
        // appended unless the host name already ends with it.
        var domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
        var computerDns = Dns.GetHostName();
        if (!computerDns.EndsWith(domainName))
        {
            computerDns = $"{computerDns}.{domainName}";
        }

        return $"{Guid.NewGuid().ToString("N")}.{computerDns}";
    }
    private static byte[] TrimTrailingZeroes(byte[] array)
    {
        if (array is null || array.Length == 0)
        {
            return array;
        }
        return array.Reverse().SkipWhile(x => x == 0).Reverse().ToArray();
    }

    /// <summary>
    /// Only the base changes; countIp is not reset, so the next address keeps the current offset
    /// from the new base.
    /// </summary>
    public void ChangeStartingIpAddress(string ip) 
    {
        IpStart = ip;
    }


}
