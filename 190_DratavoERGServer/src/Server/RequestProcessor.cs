/*
 * Parses raw HTTP request or response text into a RequestHeader and a Content string.
 * PrepareRequest splits the text at the first blank line. It then reads the method, version,
 * resource path and, for CONNECT, the port from the first line, and stores the remaining header
 * lines in a new RequestHeader. The string constructor runs PrepareRequest at once, while the
 * parameterless one leaves both properties null until PrepareRequest is called.
 */
using Dratavo.Diagnostics;
using Dratavo.ERG.Server.Utils;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dratavo.ERG.Server.Server
{
    public class RequestProcessor
    {
        /// <summary>
        /// Request content after headers.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        ///Request Header
        /// </summary>
        public RequestHeader RequestHeader { get; set; }

        /// <summary>
        /// Request constructor
        /// </summary>
        public RequestProcessor(String request, IProgramTrace logger)
        {
            PrepareRequest(request, logger);
        }

        public RequestProcessor()
        {
        }

        /// <summary>
        /// Prepares the Request
        /// </summary>
        /// <param name="ascii">string Value</param>
        public void PrepareRequest(String ascii, IProgramTrace logger)
        {
            LogHelper.LogVerboseInfo(true, logger, null);

            string[] slit;
            string content = string.Empty;
            // The header block is everything before the first blank line, and Content is everything
            // after it. Without a blank line the whole text counts as headers and Content
            // stays empty.
            if (ascii.Contains("\r\n\r\n"))
            {
                // With a count of 2 only the first blank line splits, so any later blank lines
                // inside the body stay part of Content.
                slit = ascii.Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
                ascii = slit[0];
                if (slit.Length > 1)
                {
                    content = slit[1];
                }
            }

            // Split always returns at least one element, so headers[0] exists even for empty text.
            string[] headers = ascii.Split(new[] { "\r\n" }, StringSplitOptions.None);
            string firstLine = headers[0];

            #region CONNECT_HTTPS

            //Identify the Connect Url and Secure Port
            Regex pattern = new Regex("CONNECT (.*):(.*) HTTP", RegexOptions.IgnoreCase);
            int securedPort = 0;
            // Example: "CONNECT host:443 HTTP/1.1" gives a port of 443; the port text must be an
            // integer or Convert.ToInt32 throws, and for non-CONNECT lines securedPort stays 0.
            if (pattern.Match(firstLine).Success)
            {
                string host = pattern.Match(firstLine).Groups[1].Value;
                securedPort = Convert.ToInt32(pattern.Match(firstLine).Groups[2].Value);
            }

            #endregion CONNECT_HTTPS

            //Extract the header lines
            string[] lines = headers.ToList().GetRange(1, (headers.Length - 1)).ToArray();

            //Frame Kind
            FrameKind frame;

            // The checks run in order and the first substring found wins; a status line such as
            // "HTTP/1.1 200 OK" matches none and becomes RESPONSE.
            if (firstLine.Contains("GET"))
            {
                frame = FrameKind.GET;
            }
            else if (firstLine.Contains("POST"))
            {
                frame = FrameKind.POST;
            }
            else if (firstLine.Contains("CONNECT"))
            {
                frame = FrameKind.CONNECT;
            }
            else if (firstLine.Contains("PUT"))
            {
                frame = FrameKind.PUT;
            }
            else if (firstLine.Contains("DELETE"))
            {
                frame = FrameKind.DELETE;
            }
            else
            {
                frame = FrameKind.RESPONSE;
            }

            HttpVersion version;
            // Only HTTP/1.0 is told apart; any other or absent version is recorded as V1_1.
            if (firstLine.Contains("HTTP/1.0"))
            {
                version = HttpVersion.V1_0;
            }
            else
            {
                version = HttpVersion.V1_1;
            }

            string resourcePath = "";
            // The path is the second space-separated token, e.g. "GET /api/items HTTP/1.1" gives
            // "/api/items"; RESPONSE frames keep an empty path.
            if (frame == FrameKind.CONNECT
                || frame == FrameKind.GET
                || frame == FrameKind.POST
                || frame == FrameKind.PUT
                || frame == FrameKind.DELETE)
                resourcePath = firstLine.Split(' ')[1];

            // ResponseCode is left empty for every frame kind here.
            string responseCode = "";

            RequestHeader = new RequestHeader()
            {
                FrameKind1 = frame,
                HeaderLines = lines.ToList(),
                ResponseCode = responseCode,
                Version = version,
                ResourcePath = resourcePath,
                SecurePort = (securedPort),
                firstLine = firstLine
            };

            Content = content;
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// Dispose the header and content of the request
        /// </summary>
        public void Dispose()
        {
            Content = null;
            // RequestHeader is set only by PrepareRequest, so this call expects the header to have
            // been parsed first.
            RequestHeader.Dispose();
        }
    }
}
