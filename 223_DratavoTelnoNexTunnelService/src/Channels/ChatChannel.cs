/*
 * Acts as an in-process chat peer that answers each message it receives. Bytes the session writes
 * are queued in a growable buffer. Each read waits until data exists, takes all queued bytes as
 * one message, and returns a JSON reply. WriteAsync and ReadAsync share _buffer, _count and
 * _waitingTask under a lock on the instance, and a write completes any pending read's wait.
 * ConnectAsync must run first, because it allocates the buffer that WriteAsync copies into.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Dratavo.TelnoNex.TunnelService.Channels
{
    internal class ChatChannel : SessionChannel
    {
        private HttpListenerContext _context;
        private byte[] _buffer;
        private int _count;
        /// <summary>
        /// Set only while a read found no queued bytes. The next write completes it and clears it,
        /// so one write wakes one waiting reader.
        /// </summary>
        private TaskCompletionSource<int> _waitingTask;

        public ChatChannel(HttpListenerContext context)
        {
            _context = context;
        }

        public override bool IsConnected => true;

        public override void Close()
        {
        }

        public override Task ConnectAsync()
        {
            var parameters = _context.Request.QueryString;
            Dratavo.Comm.Log.Debug($"[WebSocket {SessionId}]: Parameters");
            foreach (var name in parameters.Keys)
            {
                var value = parameters[name.ToString()];
                Dratavo.Comm.Log.Debug($"{name}:{value}");
            }

            _buffer = new byte[4096];
            _count = 0;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The whole queue is consumed per read, so several writes between two reads are merged
        /// into one message.
        /// </summary>
        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            Task<int> awaitTask = null;
            lock (this)
            {
                // The empty check and the creation of the wait happen under the same lock as the
                // write, so a write arriving in between cannot be missed.
                if (_count == 0)
                {
                    _waitingTask = new TaskCompletionSource<int>();
                    awaitTask = _waitingTask.Task;
                }
            }

            if (awaitTask != null)
            {
                await WithCancellation(awaitTask);
            }

            // The request's content encoding both decodes the message and encodes the reply, with
            // UTF-8 used when the request gives none.
            var encoding = _context.Request.ContentEncoding ?? Encoding.UTF8;
            string message;
            lock (this)
            {
                message = encoding.GetString(_buffer, 0, _count);
                _count = 0;
            }

            Dratavo.Comm.Log.Debug($"[WebSocket {SessionId}]: Received message: {message}");

            var answer = "Hello!";

            // Captures the first "text" value up to the next double quote. For example,
            // {"text":"hi"} gives "You said: hi", while no match or an empty value leaves
            // "Hello!".
            var regexPattern = "\"text\":\"(?<whatYouSaid>[^\"]*)\"";
            var whatYouSaidMatch = Regex.Match(message, regexPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            if ((whatYouSaidMatch != null) && (whatYouSaidMatch.Success))
            {
                var whatYouSaid = whatYouSaidMatch.Groups["whatYouSaid"].Value;
                if (!string.IsNullOrEmpty(whatYouSaid))
                {
                    answer = $"You said: {whatYouSaid}";
                }
            }

            var epoch = new DateTime(1970, 01, 01);
            var epochSpan = DateTime.UtcNow - epoch;
            // The date field is the milliseconds elapsed since 1970-01-01, taken from UtcNow, and
            // may be fractional.
            message = $"{{\"text\":\"{answer}\",\"type\":\"message\",\"name\":\"Server\",\"date\":{epochSpan.TotalMilliseconds}}}";
            var binary = encoding.GetBytes(message);
            // A reply longer than count is cut to count bytes, and the rest is dropped.
            var writeCount = Math.Min(count, binary.Length);
            Array.Copy(binary, 0, buffer, offset, writeCount);

            return writeCount;
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count)
        {
            lock (this)
            {
                // Grows to exactly the size needed. For example, a 4096-byte buffer holding 4000
                // bytes that receives 200 more becomes 4200 bytes. The checked sum throws
                // OverflowException past the int range.
                if (count > _buffer.Length - _count)
                {
                    var newBuffer = new byte[checked(_count + count)];
                    Array.Copy(_buffer, 0, newBuffer, 0, _count);
                    _buffer = newBuffer;
                }

                Array.Copy(buffer, offset, _buffer, _count, count);
                _count += count;

                if (_waitingTask != null)
                {
                    var task = _waitingTask;
                    _waitingTask = null;
                    task.TrySetResult(_count);
                }
            }

            return Task.CompletedTask;
        }
    }
}
