namespace Dratavo.HelpDesk.Framework.Core
{
    using System.IO;
    using System.Text;

    public static class StreamExtensions
    {
        /// <summary>
        /// The rest of the stream as UTF-8 text; a seekable stream is rewound afterwards so it can be read again.
        /// </summary>
        public static string ReadStreamAsString(this Stream stream)
        {
            if (stream == null)
            {
                return null;
            }

            string text;
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            {
                text = reader.ReadToEnd();
            }

            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }

            return text;
        }
    }
}
