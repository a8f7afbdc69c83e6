/*
 * Produces short log strings for HTTP request and response bodies in an OWIN pipeline. The
 * constructor must run before downstream middleware writes the response, because for /api/ paths
 * outside /api/docs it swaps the response stream for an in-memory buffer. GetRequestBody buffers
 * and rewinds the request so later handlers can still read it. GetResponseBody must run after the
 * response is written: it summarizes the buffer, then copies it into the original stream.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Owin;

namespace Dratavo.IoT.LoggingService.Api.OwinMiddleware
{
	internal class BodyLogger
	{
		/// <summary>
		/// Cap on logged text, in bytes for requests and characters for responses; a 600-byte
		/// request logs its first 512 bytes plus "...".
		/// </summary>
		private const int BodyBytes = 512;
		private bool isCaptureResponse;
		private OwinContext ctx;
		private Stream responseOriginal;
		private MemoryStream responseIntercept;

		internal BodyLogger(OwinContext ctx)
		{
			// Initialize first!
			this.ctx = ctx;
			isCaptureResponse = false;

			var path = ctx.Request.Path.Value;

			// Log all requests to API: except for OpenAPI generator pages!
			if (path.StartsWith("/api/") && !path.StartsWith("/api/docs"))
			{
				isCaptureResponse = true;

				responseOriginal = this.ctx.Response.Body;
				responseIntercept = new MemoryStream();
				this.ctx.Response.Body = responseIntercept;
			}
		}

		internal string GetRequestBody()
		{
			var memoryStream = new MemoryStream();
			ctx.Request.Body.CopyTo(memoryStream);

			// Empty (EXE) bodies
			if (memoryStream.Length == 0)
			{
				return string.Empty;
			}

			string REQSTR;

			// Skip logging of Body for LOG UPLOADER messages (these are binary data
			// when there are attachments, and there are frequent calls: no need to
			// clutter the API log) 
			if (Regex.IsMatch(ctx.Request.Path.Value, "/api/log/upload"))
			{
				REQSTR = "Body contains binary data";
			}
			else
			{
				REQSTR = Encoding.ASCII.GetString(memoryStream.ToArray(), 0, Math.Min((int)memoryStream.Length, BodyBytes));
				if (memoryStream.Length > BodyBytes )
				{
					REQSTR += "...";
				}
				REQSTR = REQSTR.Replace("\n", string.Empty);
			}

			// The original request stream has already been read to its end, so the buffered copy
			// is rewound and put in its place.
			memoryStream.Seek(0, SeekOrigin.Begin);
			ctx.Request.Body = memoryStream;

			return $"Body size: {memoryStream.Length}: {REQSTR}";
		}

		internal string GetResponseBody()
		{
			if (!isCaptureResponse)
			{
				return $"Body size: {ctx.Response.ContentLength}";
			}

			var charArray = new char[BodyBytes];
			responseIntercept.Seek(0, System.IO.SeekOrigin.Begin);
			var bytesRead = new StreamReader(responseIntercept).Read(charArray, 0, BodyBytes);
			var RESSTR = new string(charArray, 0, bytesRead);
			if (responseIntercept.Length > BodyBytes)
			{
				RESSTR += "...";
			}
			RESSTR = RESSTR.Replace("\n", string.Empty);

			// Without restoring the original stream and copying the buffer into it, the client
			// would receive no body.
			ctx.Response.Body = responseOriginal;
			responseIntercept.Seek(0, System.IO.SeekOrigin.Begin);
			responseIntercept.CopyTo(ctx.Response.Body);

			return $"Body size: {responseIntercept.Length}: {RESSTR}";
		}
	}
}
