/*
 * Holds a single request payload, either text or a stream, and turns it into HttpContent on
 * demand. Each SetPayload overload clears the other kind, so the last call wins. An empty string
 * counts as no payload, making HasNoPayload true and Build return null.
 */
using System.IO;
using System.Net.Http;
using System.Reflection;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class HttpContentBuilder
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        private string _text;
        private Stream _stream;
        public bool HasNoPayload => string.IsNullOrEmpty(_text) && _stream == null;

        public void SetPayload(string text)
        {
            _stream = null;
            _text = text;
        }

        public void SetPayload(Stream stream)
        {
            _stream = stream;
            _text = null;
        }

        public HttpContent Build()
        {
            if (!string.IsNullOrEmpty(_text))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"Request payload: {_text}");
                }

                return new StringContent(_text);
            }

            if (_stream != null)
            {
                if (Log.IsDebugEnabled)
                {
                    // Stream.Length throws on non-seekable streams, so it is only read when the
                    // stream can seek.
                    Log.Debug(_stream.CanSeek ? $"Request payload: <BINARY({_stream.Length})>" : "Request payload: <BINARY>");
                }

                // StreamContent reads from this stream when the request is sent, so it must stay
                // open and positioned at the data until then.
                return new StreamContent(_stream);
            }

            return null;
        }
    }
}
