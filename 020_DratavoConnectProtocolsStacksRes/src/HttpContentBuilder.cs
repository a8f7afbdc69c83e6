/*
 * Holds a request body as either text or a stream and turns it into HttpContent on demand. Each
 * SetPayload overload clears the other form, so at most one is pending; Build prefers text and
 * returns null when neither is set.
 */
using System.Net.Http;
using System.Reflection;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities
{
    public class HttpContentBuilder
    {
        private string _text;
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        private System.IO.Stream _stream;

        /// <summary>
        /// Empty text counts as no payload, matching Build, which returns null in that case.
        /// </summary>
        public bool HasNoPayload => string.IsNullOrEmpty(_text) && _stream is null;

        public void SetPayload(string text)
        {
            _stream = null;
            _text = text;
        }
        public void SetPayload(System.IO.Stream stream)
        {
            _stream = stream;
            _text = null;
        }
        public HttpContent Build()
        {
            if (!string.IsNullOrEmpty(_text))
            {
                if (Log.IsDebugEnabled)
                    Log.Debug($"Request payload: {_text}");
                return new StringContent(_text);
            }
            if (_stream != null)
            {
                // Length is read only for seekable streams, because a non-seekable stream throws
                // on Length.
                if (Log.IsDebugEnabled)
                    Log.Debug(_stream.CanSeek ? $"Request payload: <BINARY({_stream.Length})>" : "Request payload: <BINARY>");
                return new StreamContent(_stream);
            }
            return null;
        }
    }
}
