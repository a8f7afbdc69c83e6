using System;
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Cryptography.Scep.Transport.Response
{
    /// <summary>
    ///     Handles the SCEP API response for the GetCACaps operation.
    /// </summary>
    public class GetCaCapsResponseHandler : IScepResponseHandler<Capabilities>
    {
        /// <summary>
        ///     Parses the raw response data from the SCEP server and builds a <see cref="Capabilities" /> instance.
        /// </summary>
        /// <param name="responseContent">The entire response body received from the SCEP server.</param>
        /// <param name="responseMimeType">The MIME type of the response payload.</param>
        /// <returns>A <see cref="Capabilities" /> object containing the list of supported SCEP capabilities.</returns>
        public Capabilities GetResponse(byte[] responseContent, string responseMimeType)
        {
            // An empty body yields an empty Capabilities rather than an error.
            var capabilities = new List<Capability>();
            using (var stream = new MemoryStream(responseContent))
            using (var reader = new StreamReader(stream))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    // Blank lines, including a trailing newline, are skipped rather than treated
                    // as unknown capabilities.
                    if (string.IsNullOrEmpty(line))
                        continue;
                    // Whitespace is not trimmed, so a line like "SHA-256 " fails the match and
                    // aborts parsing.
                    if (line != null && Capability.TryParse(line, out var cap))
                    {
                        capabilities.Add(cap);
                    }
                    else
                    {
                        // A single unrecognised line rejects the whole response instead of being
                        // ignored.
                        throw new InvalidOperationException(
                            "Unable to get CA capabilities from SCEP server. Unexpected content.");
                    }
                }
            }

            return new Capabilities(capabilities);
        }
    }
}
