/*
 * Detects loopback hosts in URLs, pulls the port out of server bind URLs and strips braces from
 * template URLs. It also holds message texts for warning about or rejecting loopback addresses.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.Common;

public static class URIHelper
{
    public const string NOLOOPBACKWARNING = @"We do not recommend using a loopback address (localhost or 127.0.0.1). If you do this, it can generate incorrect links and cause remote system components not to function.";

    public const string NOLOOPBACKERROR = @"We do not allow using a loopback address (localhost or 127.0.0.1) for this operation. Please use the fully qualified domain name (FQDN) instead.";

    public const string NOLOOPBACKERRORMQTTCLUSTER = @"An MQTT server registered with a loopback address (localhost or 127.0.0.1) is not supported for protocol adapter clustering. Please use the fully qualified domain name (FQDN) when registering the server in DRATAVO Connect.";

    /// <summary>
    /// Host prefixes treated as loopback, matched after lower-casing and removing any scheme. IPv6
    /// appears in both expanded and compressed form.
    /// </summary>
    private static List<string> loopbackWarnables = new List<string>() {"localhost","127.0.0.1", "0:0:0:0:0:0:0:1", "::1" };
        public static bool IsLoopback(string url)
    {
        url = url.ToLower();
        int schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
        if (schemeEnd >= 0)
        {
            url = url.Substring(schemeEnd + 3).TrimStart('[');
        }
        foreach(var warnable in loopbackWarnables)
        {
            if (url.StartsWith(warnable))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Extracts the port number from a given serverBindUrl
    /// </summary>
    /// <exception cref="ArgumentException"></exception>
    public static int GetPortFromServerBindUrl(string serverBindUrl)
    {
        if (string.IsNullOrEmpty(serverBindUrl))
        {
            throw new ArgumentException("Failed to extract port number: ServerBindUrl is null or empty");
        }

        var sanitizedUri = serverBindUrl.ToLowerInvariant()
            .Replace("http:", "")
            .Replace("https:", "");

        var splitUrlSegments = sanitizedUri.Split(':');
        if (splitUrlSegments.Length < 2)
        {
            throw new ArgumentException("Failed to extract port number:  ServerBindUrl (" + serverBindUrl + ") does not contain port information");
        }

        // Any path after the port is cut at the first '/', so '5001/api' parses to 5001. A
        // non-numeric segment throws.
        var pathIndex = splitUrlSegments[1].IndexOf('/');
        if (!int.TryParse((pathIndex == -1 ? splitUrlSegments[1] : splitUrlSegments[1][..pathIndex]).Trim(), out var portNumber)) 
        {
            throw new ArgumentException("Failed to extract port number:  ServerBindUrl (" + serverBindUrl + ") does not contain valid port number");
        }

        return portNumber;
    }

    /// <summary>
    /// Normalizes passed value from template to proper <see cref="Uri"/>
    /// </summary>
    /// <param name="template">Template value.</param>
    /// <returns>The <see cref="Uri"/>.</returns>
    public static Uri NormalizeTemplateUrl(string template)
    {
        return new Uri(template.Replace("{", "").Replace("}", ""));
    }
}
