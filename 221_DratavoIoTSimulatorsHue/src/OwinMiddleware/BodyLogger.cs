/*
 * Captures the request and response bodies of one OWIN request as short log strings. It must be
 * constructed before the rest of the pipeline runs, because for paths under "/api/" other than
 * "/api/docs" it swaps the response stream for an in-memory buffer. GetRequestBody buffers the
 * request stream and puts a rewound copy back so downstream code can still read it.
 * GetResponseBody must run after the response is written, since it is what copies the buffered
 * bytes to the client stream.
 */
using Microsoft.Owin;
using System;
using System.IO;
using System.Text;

namespace Dratavo.IoT.Simulators.Hue.OwinMiddleware
{
    class BodyLogger
    {
        /// <summary>
        /// Most bytes or characters shown in a log line; longer bodies are cut and end with "...",
        /// so a 600-byte body shows its first 512 bytes.
        /// </summary>
        private const int BodyBytes = 512;
        private bool isCaptureResponse;
        private OwinContext ctx;
        private Stream responseOriginal;
        private MemoryStream responseIntercept;

        internal BodyLogger(OwinContext ctx)
        {
            this.ctx = ctx;
            isCaptureResponse = false;
            if (ctx.Request.Path.Value.StartsWith("/api/") && !ctx.Request.Path.Value.StartsWith("/api/docs"))
            {
                isCaptureResponse = true;
                responseOriginal = this.ctx.Response.Body;
                responseIntercept = new MemoryStream();
                this.ctx.Response.Body = responseIntercept;
            }
        }

        /// <summary>
        /// Get request body as string.
        /// </summary>
        /// <returns>Request body in string form.</returns>
        internal string GetRequestBody()
        {
            var stream1 = new MemoryStream();
            // Reading drains the original stream, so it is replaced below with this rewound copy.
            ctx.Request.Body.CopyTo(stream1);
            if (stream1.Length == 0)
            {
                return string.Empty;
            }

            string body = Encoding.ASCII.GetString(
                stream1.ToArray(), 0, (int)Math.Min(stream1.Length, BodyBytes));
            if (stream1.Length > BodyBytes)
            {
                body += "...";
            }

            body = body.Replace("\n", string.Empty);

            stream1.Seek(0, SeekOrigin.Begin);
            ctx.Request.Body = stream1;

            return string.Format("Body size: {0}: {1}", stream1.Length, body);
        }

        /// <summary>
        /// Get response body as string.
        /// </summary>
        /// <returns>Response body in string form.</returns>
        internal string GetResponseBody()
        {
            if (!isCaptureResponse)
            {
                // Bodies outside the captured paths are reported only by the Content-Length
                // header.
                return string.Format("Body size: {0}", ctx.Response.ContentLength);
            }

            char[] inputBuffer = new char[BodyBytes];

            responseIntercept.Seek(0, SeekOrigin.Begin);

            // The reader is left undisposed, since disposing it would close the buffer that is
            // still copied out below.
            var streamReader = new StreamReader(responseIntercept);
            int readChars = streamReader.Read(inputBuffer, 0, BodyBytes);
            var body = new string(inputBuffer, 0, readChars);

            if (responseIntercept.Length > BodyBytes)
            {
                body += "...";
            }

            body = body.Replace("\n", string.Empty);

            ctx.Response.Body = responseOriginal;

            responseIntercept.Seek(0, SeekOrigin.Begin);
            responseIntercept.CopyTo(ctx.Response.Body);

            return string.Format("Body size: {0}: {1}", responseIntercept.Length, body);
        }
    }
}
