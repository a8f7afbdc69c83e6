/*
 * Detects whether a host string starts with a loopback name or address, and supplies a warning
 * text for such input.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.Installer.Common
{
    public static class URIHelper
    {
        public const string NOLOOPBACKWARNING = "We do not recommend using a loopback address (localhost or 127.0.0.1). If you do this, it can generate incorrect links and cause remote system components not to function.";

        private static List<string> loopbackWarnables = new List<string>() { "localhost", "127.0.0.1", "0:0:0:0:0:0:0:1", "::1" };

        public static bool IsLoopback(string url)
        {
            // Lowercasing makes the prefix check case-insensitive, so "LocalHost:8080" returns
            // true.
            url = url.ToLower();
            foreach (string item in loopbackWarnables)
            {
                if (url.StartsWith(item))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
