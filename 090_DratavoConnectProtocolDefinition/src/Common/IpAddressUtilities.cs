/*
 * Converts IP address strings and range strings to unsigned 32-bit numbers, tests addresses
 * against ranges, counts hosts and enumerates the addresses in a range. A range is written in one
 * of three forms: base/prefix length, base/dotted mask, or first-last. The public methods try the
 * parsers in that order. Prefix and mask forms become first and last addresses through byte-wise
 * AND, OR and NOT over the address bytes. Parsed addresses and range bounds go into two bounded
 * static caches shared by all callers. Most failures are logged and returned as null, false or 0.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common;

public static class IpAddressUtilities
{
    private static readonly Serilog.ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Once a cache reaches its limit, the next insert first evicts a fifth of its entries. That is
    /// 10000 of 50000 addresses, or 200 of 1000 ranges.
    /// </summary>
    private const int IpAddressCacheLimit = 50000;
    private const int IpRangeCacheLimit = 1000;
    /// <summary>
    /// Reads use the concurrent dictionary without the lock. The lock only serializes writers, so
    /// the count check, the eviction and the insert happen as one step.
    /// </summary>
    private static readonly ConcurrentDictionary<string, uint> IpAddressCache = new();
    private static readonly object IpAddressCacheLock = new();
    private static readonly ConcurrentDictionary<string, (uint First, uint Last)> IpRangeCache = new();
    private static readonly object IpRangeCacheLock = new();
    /// <summary>
    /// These are the network and broadcast addresses, subtracted from prefix-length host counts: a
    /// /24 gives 256 - 2 = 254.
    /// </summary>
    private static readonly int NumberOfUnusableHostsInSubnet = 2;

    /// <summary>
    /// Fast tryparse implementation for ip and mask, use cached dictionary for a more cost effective search
    /// </summary>
    /// <param name="ipString">Input ip</param>
    /// <returns>Returns uint converted from input ip</returns>
    public static uint? GetIpAddressInt32(string ipString)
    {
        if (ipString == null)
        {
            return null;
        }

        // Only successful parses are cached, so an invalid string is parsed and logged again on
        // every call.
        if (IpAddressCache.TryGetValue(ipString, out var cacheResult))
        {
            return cacheResult;
        }

        var addr = GetIpAddressFromString(ipString);
        if (addr == null)
        {
            return null;
        }

        var result = addr.ToUInt32();

        lock (IpAddressCacheLock)
        {
            if (IpAddressCache.Count >= IpAddressCacheLimit)
            {
                ReclaimCacheSpace(IpAddressCache);
            }

            // Another thread may have stored the same key since the lookup above; TryAdd then
            // keeps the existing equal value.
            IpAddressCache.TryAdd(ipString, result);
        }

        return result;
    }

    public static (uint First, uint Last)? GetIpAdressInt32BoundaryFromRangeString(string rangeString)
    {
        if (rangeString == null)
        {
            return null;
        }

        if (IpRangeCache.TryGetValue(rangeString, out var cacheResult))
        {
            return cacheResult;
        }

        try
        {
            IPAddress? baseIpAddr = null;
            IPAddress? maskedIpAddr = null;
            if (TryParseIpRangeWithCidr(rangeString, out var baseAddr, out var maskLen))
            {
                (baseIpAddr, maskedIpAddr) = EvaluateIpAddressBoundsWithCIDR(baseAddr, maskLen);
            }
            else if (TryParseIpRangeWithSubnetMask(rangeString, out baseAddr, out var mask))
            {
                (baseIpAddr, maskedIpAddr) = EvaluateIpAddressBoundsWithSubnetMask(baseAddr, mask);
            }

            if (baseIpAddr == null || maskedIpAddr == null)
            {
                Log.Warning("Failed to parse ip address boundary from range: {RangeString}", rangeString);
                return null;
            }

            var result = (baseIpAddr.ToUInt32(), maskedIpAddr.ToUInt32());
            lock (IpRangeCacheLock)
            {
                if (IpRangeCache.Count >= IpRangeCacheLimit)
                {
                    ReclaimCacheSpace(IpRangeCache);
                }

                IpRangeCache.TryAdd(rangeString, result);
            }

            return result;
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception occurred while parsing IP Address range string");
            return null;
        }
    }

    /// <summary>
    /// Leading zeros are stripped before parsing. Any failure, including the empty span
    /// RemoveLeadingZero returns for text with no '.' or ':', is logged and returned as null.
    /// </summary>
    public static IPAddress? GetIpAddressFromString(ReadOnlySpan<char> ipString)
    {
        try
        {
            ipString = RemoveLeadingZero(ipString);
            return IPAddress.Parse(ipString);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to parse ip address {S}", ipString.ToString());
            return null;
        }
    }

    /// <summary>
    /// Removes redunant leading zeros if the address was gien with them e.g 001.001.012.23
    /// since IPAddress.Parse will fail with leading zeros
    /// </summary>
    /// <returns>String after removing leading zeros</returns>
    private static ReadOnlySpan<char> RemoveLeadingZero(ReadOnlySpan<char> ipAddress)
    {
        var addrString = ipAddress.ToString();
        var delimiter = ".";
        string[]? segments = null;

        if (addrString.Contains('.'))
        {
            segments = addrString.Split('.');
        }
        else
        {
            if (addrString.Contains(':'))
            {
                segments = addrString.Split(':');
                delimiter = ":";
            }
            else
            {
                // The default span makes IPAddress.Parse throw in GetIpAddressFromString, which
                // turns the failure into null.
                return null;
            }
        }

        for (var i = 0; i < segments.Length; i++)
        {
            // Empty segments of a compressed IPv6 run stay empty.
            if (delimiter == ":" && segments[i].Length == 0)
            {
                continue;
            }

            // In a colon-separated address, "0db8" becomes "db8" and "0001" becomes "1".
            segments[i] = segments[i].TrimStart('0');
            // just in case all digits are 0s e.g. 000.111.000.
            if (string.IsNullOrEmpty(segments[i]))
            {
                segments[i] = "0";
            }
        }

        return string.Join(delimiter, segments).AsSpan();
    }

    /// <summary>
    /// Checks a range string as prefix form, then mask form, then first-last form, and reports the
    /// usable host count. On any failure hostCount stays 0 and errorCode names the reason.
    /// </summary>
    public static bool ValidateIpMaskRange(string rangeString, out IpRangeParsingErrorCode errorCode, out int hostCount)
    {
        hostCount = 0;
        errorCode = IpRangeParsingErrorCode.None;
        if (TryParseIpRangeWithCidr(rangeString, out var baseAddr, out var maskLen))
        {
            if (!IPAddress.TryParse(baseAddr, out var address))
            {
                Log.Error("Invalid base IP address format: {S}", baseAddr.ToString());
                errorCode = IpRangeParsingErrorCode.InvalidBaseIPAddressFormat;
                return false;
            }

            if (maskLen > 32)
            {
                Log.Error("Invalid range value or format: {MaskLength}. It should be less than or equal 32", maskLen);
                errorCode = IpRangeParsingErrorCode.InvalidCDRValue;
                return false;
            }

            // A /31 or /32 counts as zero usable hosts. Otherwise a /24, for example, gives (1 <<
            // 8) - 2 = 254.
            hostCount = maskLen >= 31
                            ? 0
                            : (1 << (32 - maskLen)) - NumberOfUnusableHostsInSubnet;

            return true;
        }

        if (TryParseIpRangeWithSubnetMask(rangeString, out baseAddr, out var mask))
        {
            if (!IPAddress.TryParse(baseAddr, out var address))
            {
                Log.Error("Invalid base IP address format: {S}", baseAddr.ToString());
                errorCode = IpRangeParsingErrorCode.InvalidBaseIPAddressFormat;
                return false;
            }

            if (!IPAddress.TryParse(mask, out var maskAddress) || !ValidateSubnetMask(maskAddress.GetAddressBytes()))
            {
                Log.Error("Invalid mask format: {S}", mask.ToString());
                errorCode = IpRangeParsingErrorCode.InvalidMaskFormat;
                return false;
            }

            // These two masks are matched as text because they leave no usable hosts.
            if ((mask.Equals("255.255.255.255", StringComparison.Ordinal)) ||
                (mask.Equals("255.255.255.254", StringComparison.Ordinal)))
            {
                hostCount = 0;
            }
            else
            {
                hostCount = -1 - (int)maskAddress.ToUInt32() - 1;
            }

            return true;
        }

        if (TryParseIpRangeWithFirstLast(rangeString, out var baseFirst, out var baseLast))
        {
            var minAddress = GetIpAddressFromString(baseFirst);
            var maxAddress = GetIpAddressFromString(baseLast);
            if (minAddress == null || maxAddress == null)
            {
                errorCode = IpRangeParsingErrorCode.InvalidIPAddressRangeFormat;
                return false;
            }

            // TryParse leads to the same dependency of ipaddress parse
            hostCount = (int)(maxAddress.ToUInt32() - minAddress.ToUInt32()) + 1;

            if (hostCount < 0)
            {
                Log.Error("Second IP in range is higher than the first: {S}-{ToString1}", baseFirst.ToString(),
                          baseLast.ToString());
                errorCode = IpRangeParsingErrorCode.InvalidIPAddressRangeFormat;
                return false;
            }

            return true;
        }

        errorCode = IpRangeParsingErrorCode.InvalidFormat;
        Log.Error("Invalid format for IP range/mask: {RangeString}", rangeString);
        return false;
    }

    /// <summary>
    /// Returns the host count from ValidateIpMaskRange and ignores its bool. A failed check reads
    /// as 0, with errorCode set.
    /// </summary>
    public static int CountIpAddressesInRange(string rangeString, out IpRangeParsingErrorCode errorCode)
    {
        ValidateIpMaskRange(rangeString, out errorCode, out var hostCount);
        return hostCount;
    }

    /// <summary>
    /// Bounds come from GetIpAdressInt32BoundaryFromRangeString, so only prefix and mask forms are
    /// accepted. Both ends are inclusive, so the network and broadcast addresses count as inside.
    /// </summary>
    public static bool IpAddressInRange(string rangeString, string address)
    {
        if (string.IsNullOrWhiteSpace(address) || string.IsNullOrWhiteSpace(rangeString))
        {
            return false;
        }

        try
        {
            var addressUInt32 = GetIpAddressInt32(address);
            if (!addressUInt32.HasValue)
            {
                Log.Error("Because of IP {Address} parsing failure, IP evaluation will return false", address);
                return false;
            }

            var boundary = GetIpAdressInt32BoundaryFromRangeString(rangeString);
            if (!boundary.HasValue)
            {
                Log.Error("Invalid format for IP range/mask: {RangeString}", rangeString);
                return false;
            }

            return (boundary.Value.First <= addressUInt32) && (addressUInt32 <= boundary.Value.Last);
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when evaluating ip address in range");
        }

        return false;
    }

    /// <summary>
    /// Null or unparsable arguments return false, and a lower bound above the upper bound matches
    /// nothing.
    /// </summary>
    public static bool IpAddressInRange(string lower, string upper, string address)
    {
        try
        {
            var lowerAddUInt32 = GetIpAddressInt32(lower);
            var upperAddUInt32 = GetIpAddressInt32(upper);
            var addressUInt32 = GetIpAddressInt32(address);
            if (addressUInt32 == null || lowerAddUInt32 == null || upperAddUInt32 == null)
            {
                Log.Error("Because of IP parsing failure, IP evaluation will return false");
                return false;
            }

            return (lowerAddUInt32 <= addressUInt32) && (addressUInt32 <= upperAddUInt32);
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when evaluating ip address in range");
        }

        return false;
    }

    /// <summary>
    /// This is an iterator, so parsing and logging happen only when enumeration starts. Exceptions
    /// from the bound evaluators for a bad mask or prefix length reach the enumerating code, since
    /// there is no catch here.
    /// </summary>
    public static IEnumerable<IPAddress> GetIpAddresses(string rangeString)
    {
        IPAddress firstIpAddress = null;
        IPAddress lastIpAddress = null;
        var skipFirstAndLast = false;

        if (TryParseIpRangeWithCidr(rangeString, out var baseAddr, out var maskLen))
        {
            (firstIpAddress, lastIpAddress) = EvaluateIpAddressBoundsWithCIDR(baseAddr, maskLen);
            // subnet ID range, typically subject to reservation
            skipFirstAndLast = true;
        }
        else if (TryParseIpRangeWithSubnetMask(rangeString, out baseAddr, out var mask))
        {
            (firstIpAddress, lastIpAddress) = EvaluateIpAddressBoundsWithSubnetMask(baseAddr, mask);
            // subnet ID range, typically subject to reservation
            skipFirstAndLast = true;
        }
        else if (TryParseIpRangeWithFirstLast(rangeString, out var baseFirst, out var baseLast))
        {
            firstIpAddress = GetIpAddressFromString(baseFirst);
            lastIpAddress = GetIpAddressFromString(baseLast);
        }
        else
        {
            Log.Warning("Invalid format for IP range/mask: {RangeString}", rangeString);
            yield break;
        }

        if (firstIpAddress == null || lastIpAddress == null)
        {
            Log.Warning("Invalid format for IP range/mask: {RangeString}", rangeString);
            yield break;
        }

        Log.Information("Input {RangeString} evaluates to {IpAddress} -> {LastIp}, skipping first and last ips: {SkipFirstAndLast}",
                        rangeString, firstIpAddress, lastIpAddress, skipFirstAndLast);
        var firstIpUInt32 = firstIpAddress.ToUInt32();
        var lastIpUInt32 = lastIpAddress.ToUInt32();

        // A ulong counter lets the loop end when the last address is 0xFFFFFFFF; a uint counter
        // would wrap to 0 and never pass it.
        for (ulong i = firstIpUInt32; i <= lastIpUInt32; i++)
        {
            // For prefix and mask forms both ends are dropped, so /32 and /31 yield nothing and
            // /24 yields 254 addresses. First-last ranges keep both ends.
            if (skipFirstAndLast && (i == firstIpUInt32 || i == lastIpUInt32))
            {
                continue;
            }

            yield return IpAddressExtensions.IpFromUint32((uint)i);
        }
    }

    private static (IPAddress MinAddress, IPAddress MaxAddress) EvaluateIpAddressBoundsWithSubnetMask(ReadOnlySpan<char> baseAddress, ReadOnlySpan<char> mask)
    {
        var result1 = IPAddress.Parse(baseAddress).GetAddressBytes();
        var result2 = IPAddress.Parse(mask).GetAddressBytes();

        if (!ValidateSubnetMask(result2))
        {
            Log.Error("Invalid mask format: {S}", mask.ToString());
            throw new ArgumentException("Invalid mask format: " + mask.ToString());
        }

        var minAddressBytes = AndByteArray(result1, result2);
        var maxAddress = OrByteArray(minAddressBytes, NotByteArray(result2));

        return(new IPAddress(minAddressBytes), new IPAddress(maxAddress));
    }

    /// <summary>
    /// Returns (null, null) when the base does not parse, but throws when the prefix is longer than
    /// the address width: 32 bits for 4 address bytes, 128 for 16.
    /// </summary>
    private static (IPAddress MinAddress, IPAddress MaxAddress) EvaluateIpAddressBoundsWithCIDR(ReadOnlySpan<char> baseAddress, int maskLen)
    {
        var ipAddress = GetIpAddressFromString(baseAddress);
        if (ipAddress == null)
        {
            return (null, null);
        }

        var minAddressBytes = ipAddress.GetAddressBytes();
        if (maskLen > minAddressBytes.Length * 8)
        {
            Log.Error("Invalid mask length: {MaskLen}. It should be less than or equal {Length}", maskLen, minAddressBytes.Length * 8);
            throw new ArgumentException($"Invalid mask length: {maskLen}. It should be less than or equal {minAddressBytes.Length * 8}");
        }

        // Builds the mask bytes from the prefix, then derives the bounds the same way the mask
        // form does.
        var bitmap = GetBitMask(minAddressBytes.Length, maskLen);
        minAddressBytes = AndByteArray(minAddressBytes, bitmap);
        var maxAddressBytes = OrByteArray(minAddressBytes, NotByteArray(bitmap));

        return (new IPAddress(minAddressBytes), new IPAddress(maxAddressBytes));
    }

    /// <summary>
    /// Returns bufferSize bytes with the top bitLength bits set. For 4 bytes and 20 bits, the first
    /// two bytes are 0xFF; then Range(1, 4) ORs 1|2|4|8 = 15, whose byte complement is 0xF0, giving
    /// FF FF F0 00. A full-width length has remainder 0, so no partial byte is written past the
    /// end.
    /// </summary>
    private static byte[] GetBitMask(int bufferSize, int bitLength)
    {
        var mask = new byte[bufferSize];
        var maskByteLen = bitLength / 8;
        var maskRemaiderBit = bitLength % 8;

        for (var i = 0; i < maskByteLen; i++)
        {
            mask[i] = 255;
        }

        if (maskRemaiderBit > 0)
        {
            mask[maskByteLen] = (byte)~Enumerable.Range(1, 8 - maskRemaiderBit).Select(n => 1 << (n - 1)).Aggregate((a, b) => a | b);
        }

        return mask;
    }

    private static bool ValidateSubnetMask(byte[] maskBytes)
    {
        var state = maskBytes[0] & 0x80;
        foreach (var mask in maskBytes)
        {
            var maskByte = mask;
            for (var i = 0; i < 8; i++, maskByte <<= 1)
            {
                var currentBit = maskByte & 0x80;
                switch (state)
                {
                    case 0:
                        // in zero area, should all be zero
                        if (currentBit != 0)
                        {
                            return false;
                        }

                        break;
                    case 0x80:
                        // in 1 area, transit to 0 area as soon as it is 0
                        if (currentBit == 0)
                        {
                            state = 0;
                        }

                        break;
                    default: return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// B must be at least as long as A. The result is a new array and both inputs are left
    /// unchanged.
    /// </summary>
    private static byte[] AndByteArray(byte[] A, byte[] B)
    {
        var result = (byte[])A.Clone();
        for (var i = 0; i < A.Length; i++)
        {
            result[i] &= B[i];
        }

        return result;
    }

    /// <summary>
    /// B must be at least as long as A. The result is a new array.
    /// </summary>
    public static byte[] OrByteArray(byte[] A, byte[] B)
    {
        var result = (byte[])A.Clone();
        for (var i = 0; i < A.Length; i++)
        {
            result[i] |= B[i];
        }

        return result;
    }

    private static byte[] NotByteArray(byte[] bytes)
    {
        var result = (byte[])bytes.Clone();
        for (var i = 0; i < result.Length; i++)
        {
            result[i] = (byte)~result[i];
        }

        return result;
    }

    /// <summary>
    /// Splits on a single '/' without checking that the right side is an address, so prefix text
    /// such as "24" also passes here.
    /// </summary>
    private static bool TryParseIpRangeWithSubnetMask(ReadOnlySpan<char> input, out ReadOnlySpan<char> baseAddr, out ReadOnlySpan<char> mask)
    {
        return TryParseIpRangeCommon(input, '/', out baseAddr, out mask);
    }

    private static bool TryParseIpRangeWithCidr(ReadOnlySpan<char> input, out ReadOnlySpan<char> baseAddr, out int maskLength)
    {
        maskLength = 0;
        return TryParseIpRangeWithSubnetMask(input, out baseAddr, out var length) &&
               int.TryParse(length, out maskLength);
    }

    private static bool TryParseIpRangeWithFirstLast(ReadOnlySpan<char> input, out ReadOnlySpan<char> firstAddr, out ReadOnlySpan<char> lastAddr)
    {
        return TryParseIpRangeCommon(input, '-', out firstAddr, out lastAddr);
    }

    private static bool TryParseIpRangeCommon(ReadOnlySpan<char> input, char separator, out ReadOnlySpan<char> component1, out ReadOnlySpan<char> component2)
    {
        component1 = null;
        component2 = null;

        if ((input == null) || input.IsWhiteSpace())
        {
            return false;
        }

        try
        {
            var index = input.IndexOf(separator);
            if (index != -1 && index != input.Length - 1 && index == input.LastIndexOf(separator))
            {
                component1 = input.Slice(0, index).Trim();
                component2 = input.Slice(index + 1, input.Length - (index + 1)).Trim();
                return true;
            }
            else
            {
                Log.Error("Failed to parse ip range: {S}", input.ToString());
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to parse ip range: {S}", input.ToString());
        }

        return false;
    }

    /// <summary>
    /// Removes the first Count / 5 keys in the dictionary's enumeration order. That order is not
    /// insertion order, so the dropped entries are not necessarily the oldest.
    /// </summary>
    private static void ReclaimCacheSpace<K, V>(ConcurrentDictionary<K, V> dict)
    {
        foreach (var key in dict.Keys.Take(dict.Count / 5))
        {
            dict.TryRemove(key, out _);
        }
    }
    /// <summary>
    /// Reasons reported by ValidateIpMaskRange; None means the check passed.
    /// </summary>
    public enum IpRangeParsingErrorCode
    {
        None,
        InvalidFormat,
        InvalidBaseIPAddressFormat,
        InvalidCDRValue,
        InvalidMaskFormat,
        InvalidIPAddressRangeFormat
    }
}
