using System;
using System.Collections.Generic;
using System.Text;

namespace Dratavo.ERG.Server.Server
{
    /// <summary>
    /// The request line and header lines of a request, as parsed by <see cref="RequestProcessor"/>.
    /// The request is sent on rebuilt from its parts, so a changed ResourcePath or header is what
    /// the target server sees.
    /// </summary>
    public class RequestHeader
    {
        /// <summary>
        /// Value given for a header the request does not carry.
        /// </summary>
        private const string MissingValue = "default";

        public FrameKind FrameKind1 { get; set; }

        public List<string> HeaderLines { get; set; }

        public string ResponseCode { get; set; }

        public HttpVersion Version { get; set; }

        public string ResourcePath { get; set; }

        /// <summary>
        /// Port named by a CONNECT request line, 0 for other requests.
        /// </summary>
        public int SecurePort { get; set; }

        /// <summary>
        /// The request line as received.
        /// </summary>
        public string firstLine { get; set; }

        /// <summary>
        /// Gets the value of the named header (names compare without case), or "default" when the
        /// request has no such header. Setting replaces the header's value or adds the header.
        /// </summary>
        public string this[string name]
        {
            get
            {
                int index = FindHeader(name);
                if (index < 0)
                {
                    return MissingValue;
                }
                string line = HeaderLines[index];
                return line.Substring(line.IndexOf(':') + 1).Trim();
            }
            set
            {
                int index = FindHeader(name);
                string line = name + ": " + value;
                if (index < 0)
                {
                    HeaderLines.Add(line);
                }
                else
                {
                    HeaderLines[index] = line;
                }
            }
        }

        /// <summary>
        /// The request text up to and including the empty line that ends the headers. The request
        /// line keeps its method and protocol and takes the current ResourcePath; a line that is
        /// not a request (a response or unknown method) is kept as received.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            string[] parts = (firstLine ?? string.Empty).Split(' ');
            if (FrameKind1 != FrameKind.RESPONSE && parts.Length > 2)
            {
                text.Append(parts[0]).Append(' ').Append(ResourcePath).Append(' ').Append(parts[parts.Length - 1]);
            }
            else
            {
                text.Append(firstLine);
            }
            text.Append("\r\n");
            if (HeaderLines != null)
            {
                foreach (string line in HeaderLines)
                {
                    text.Append(line).Append("\r\n");
                }
            }
            text.Append("\r\n");
            return text.ToString();
        }

        public byte[] ToBytes()
        {
            return Encoding.ASCII.GetBytes(ToString());
        }

        public void Dispose()
        {
            HeaderLines = null;
        }

        private int FindHeader(string name)
        {
            if (HeaderLines == null)
            {
                return -1;
            }
            for (int i = 0; i < HeaderLines.Count; i++)
            {
                int colon = HeaderLines[i].IndexOf(':');
                if (colon > 0 && string.Equals(HeaderLines[i].Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
