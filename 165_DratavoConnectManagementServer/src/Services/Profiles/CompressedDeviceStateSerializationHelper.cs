/*
 * Converts a State to Deflate-compressed UTF-8 JSON bytes and back. The public methods return null
 * for null or empty input and otherwise hand off to the private Deflate helpers. Those helpers
 * catch any exception, log it and return null, so a caller gets null both for missing input and
 * for corrupt or unserializable data.
 */
using log4net.Config;
using Dratavo.Connect.Common;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using log4net;

namespace Dratavo.Connect.ManagementServer.Services.Profiles
{
    public class CompressedDeviceStateSerializationHelper
    {
        public static State DeserializeState(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;

            return DeserializeStateDeflate(bytes);
        }
        public static byte[] SerializeState(State state)
        {
            return state == null ? null : SerializeStateDeflate(state);
        }

        private static State DeserializeStateDeflate(byte[] bytes)
        {
            try
            {
                using (var inputStream = new MemoryStream(bytes))
                {
                    using (var decompressedStream = new MemoryStream())
                    {
                        // Reads raw Deflate data with no gzip header, so the input must come from
                        // a raw Deflate writer such as SerializeStateDeflate.
                        using (var gzipStream = new DeflateStream(inputStream, CompressionMode.Decompress))
                        {
                            gzipStream.CopyTo(decompressedStream);
                        }
                        // The fully decompressed bytes are decoded as UTF-8 before JSON parsing,
                        // matching the encoding used when serializing.
                        return MessageSerializer<State>.DeserializeFromJson(Encoding.UTF8.GetString(decompressedStream.ToArray()));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Deserialize state error", ex);
            }
            // Reached only after a logged exception.
            return null;
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        private static byte[] SerializeStateDeflate(State state)
        {
            try
            {
                string serialized = MessageSerializer<State>.SerializeToJson(state);
                using (var inputStream = new MemoryStream(Encoding.UTF8.GetBytes(serialized)))
                {
                    using (var outputStream = new MemoryStream())
                    {
                        // The Deflate stream must be disposed before ToArray so its final block is
                        // flushed into outputStream. Disposing it also closes outputStream, but
                        // MemoryStream.ToArray still works after close.
                        using (var gzipStream = new DeflateStream(outputStream, CompressionMode.Compress))
                        {
                            inputStream.CopyTo(gzipStream);
                        }
                        return outputStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("State serialization failed", ex);
            }
            return null;
        }


    }
}
