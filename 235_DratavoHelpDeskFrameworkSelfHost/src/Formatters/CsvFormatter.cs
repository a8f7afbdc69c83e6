namespace Dratavo.HelpDesk.Framework.SelfHost.Formatters
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Writes <typeparamref name="T"/> items (one or a sequence) as text/csv: a header row, then one row per item;
    /// a cell holding a comma, quote or line break is quoted, its quotes doubled.
    /// </summary>
    public abstract class CsvFormatter<T> : MediaTypeFormatter
    {
        protected CsvFormatter()
        {
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/csv"));
            // UTF-8 without a byte order mark. WriteToStreamAsync always writes with this first
            // encoding.
            SupportedEncodings.Add(new UTF8Encoding(false));
        }

        public override bool CanReadType(Type type)
        {
            // Write-only: text/csv request bodies are never bound.
            return false;
        }

        public override bool CanWriteType(Type type)
        {
            return type == typeof(T) || typeof(IEnumerable<T>).IsAssignableFrom(type);
        }

        public override async Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
        {
            // A null value, or one of neither shape, writes just the header row.
            var items = value is T ? new[] { (T)value } : (value as IEnumerable<T> ?? Enumerable.Empty<T>());
            // leaveOpen true: disposing the writer flushes it but leaves the response stream open
            // for its owner.
            var writer = new StreamWriter(writeStream, SupportedEncodings[0], 4096, true);
            using (writer)
            {
                await writer.WriteLineAsync(ToRow(GetHeaders()));
                foreach (var item in items)
                {
                    await writer.WriteLineAsync(ToRow(GetValues(item)));
                }
            }
        }

        protected abstract IEnumerable<string> GetHeaders();

        protected abstract IEnumerable<string> GetValues(T item);

        private static string ToRow(IEnumerable<string> cells)
        {
            // For example, cells a, b"c and d,e give a,"b""c","d,e". Null cells come out empty.
            return string.Join(",", cells.Select(cell =>
                cell != null && cell.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + cell.Replace("\"", "\"\"") + "\"" : cell));
        }
    }
}
