using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    /// <summary>
    /// Provides functionality to parse HTTP request and extract Host and Port information from the request headers.
    /// </summary>
    public class HttpHostParser : IHttpHostParser
    {   
        /// <summary>
        /// Matches a Host line and captures either a bracketed IPv6 literal without its brackets or
        /// a name that stops at whitespace, a colon or a bracket, plus an optional digit-only port.
        /// For example, "Host: [::1]:8080" gives ipv6 "::1" and port 8080, and "Host: example.com"
        /// gives host "example.com" with no port.
        /// </summary>
        private const string HostRegexPattern = @"^Host\s*:\s*(?:(\[(?<ipv6>[^\]]+)\])|(?<host>[^\s:\[]+))(:(?<port>\d+))?";
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Compiled;
        /// <summary>
        /// The 500 ms timeout bounds each match; a timeout throws, and the catch below turns that
        /// into a false result.
        /// </summary>
        private static readonly Regex s_hostAndPortExtractionRegex = new Regex(HostRegexPattern, Options, TimeSpan.FromMilliseconds(500));
        private const int DefaultHttpPort = 80;
        private const string IPv6GroupName = "ipv6";
        private const string HostGroupName = "host";
        private const string PortGroupName = "port";
        private readonly ITraceLogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpHostParser"/> class.
        /// </summary>
        /// <param name="logger">The logger instance for tracing parsing issues.</param>
        /// <exception cref="ArgumentNullException">Thrown if logger is null.</exception>
        public HttpHostParser(ITraceLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Attempts to extract the host and optional port from an HTTP request string using regex.
        /// </summary>
        /// <param name="request">The raw HTTP request string.</param>
        /// <param name="host">When this method returns, contains the extracted host if successful; otherwise, an empty string.</param>
        /// <param name="port">When this method returns, contains the extracted port if specified; otherwise, 80.</param>
        /// <returns>True if a valid host is extracted; otherwise, false.</returns>
        public bool TryParseHostAndPort(string request, out string host, out int port)
        {
            host = string.Empty;
            port = DefaultHttpPort;

            try
            {
                using (var reader = new StringReader(request))
                {
                    string line;

                    // Only the first line that matches is used and later Host lines are ignored.
                    // The pattern is anchored at line start, so a header such as "X-Host:" never
                    // matches.
                    while ((line = reader.ReadLine()) != null)
                    {
                        var match = s_hostAndPortExtractionRegex.Match(line);
                        if (match.Success)
                        {
                            host = match.Groups[IPv6GroupName].Success 
                                ? match.Groups[IPv6GroupName].Value 
                                : match.Groups[HostGroupName].Value;

                            // A port too large for int fails TryParse, and port keeps the default
                            // of 80.
                            if (match.Groups[PortGroupName].Success && int.TryParse(match.Groups[PortGroupName].Value, out int parsedPort))
                            {
                                port = parsedPort;
                            }
                            // The regex always captures at least one character, so false here only
                            // comes from an all-whitespace IPv6 capture such as "[ ]".
                            return !string.IsNullOrWhiteSpace(host);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A null request makes StringReader throw, which ends up here and gives false with
                // host empty and port 80.
                _logger.Error($"Exception occurred while parsing host and port from request: {ex}");
            }
            return false;
        }
    }
}
