/*
 * Shared JSON helpers: a default option set, serialisation into pooled memory streams, and a scan
 * that trims stray bytes around a JSON value. All streams come from one
 * RecyclableMemoryStreamManager, so their buffers are reused between calls.
 */
using Dratavo.Connect.Common.Logging;
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IO;
using Serilog;

namespace Dratavo.Connect.Common.Json;

public static class JsonSerializerUtilities
{
	private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	private static readonly RecyclableMemoryStreamManager RecyclableMemoryStreamManager = RecyclableMemoryStreamManagers.CreateJsonManager();

	/// <summary>
	/// One shared instance; System.Text.Json locks options after first use, so callers needing
	/// other settings should change a copy from CreateDefaultOptions.
	/// </summary>
	public static JsonSerializerOptions DefaultOptions { get; } = CreateDefaultOptions();

    public static JsonSerializerOptions CreateDefaultOptions()
	{
		var options = new JsonSerializerOptions();
		UpdateOptionsWithDefaults(options);
		return options;
	}

    /// <summary>
    /// Mutates the options passed in, so it must run before they serialise anything. Nulls are
    /// omitted on write, quoted numbers are accepted on read, and object-typed values come back as
    /// JsonNode.
    /// </summary>
    public static void UpdateOptionsWithDefaults(JsonSerializerOptions options)
    {
        options.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
        options.NumberHandling = JsonNumberHandling.AllowReadingFromString;
        options.UnknownTypeHandling = JsonUnknownTypeHandling.JsonNode;
        options.MaxDepth = 64;
        options.AllowTrailingCommas = true;
    }

    public static async Task<Stream> SerializeObjectToJsonStreamAsync<T>(this T value, JsonSerializerOptions options, CancellationToken cancellationToken = default)
    {
        if (value is null)
        {
            return null;
        }

        // The caller gets the stream at position zero and owns it, so disposing it returns its
        // buffers to the pool; the tag names the type.
        var stream = RecyclableMemoryStreamManager.GetStream(typeof(T).Name + ".SerializeObjectToJsonStreamAsync");
        await JsonSerializer.SerializeAsync(stream, value, options, cancellationToken).ConfigureAwait(false);
        stream.Position = 0;

        return stream;
    }

    public static async Task<byte[]> SerializeWithUtf8JsonWriterAsync(Func<Utf8JsonWriter, Task<bool>> writerTask)
    {
        using var stream = RecyclableMemoryStreamManager.GetStream();
		bool writeSuccess;
		// The writer is disposed, which flushes its buffered bytes, before ToArray reads the
		// stream. A false result from the callback yields null rather than partial output.
		await using (var writer = new Utf8JsonWriter((Stream)stream))
		{
			writeSuccess = await writerTask(writer).ConfigureAwait(false);
		}
		return writeSuccess ? stream.ToArray() : null;
    }

    /// <summary>
    /// Finds the first and last valid JSON characters (plus pre/post spaces) in the array
    /// </summary>
    /// <param name="data">A JSON document</param>
    /// <returns>A tuple indicating the index and length of the valid JSON</returns>
    public static (int index, int length) FindValidJsonIndex(byte[] data)
    {
        if (data == null)
        {
            return (0, 0);
        }

        // For "  {\"a\":1}\r\n" (11 bytes) end steps back from 10 to the '}' at 8 and start
        // forward to the '{' at 2, giving (2, 7).
        int start = 0, end = data.Length - 1;

        while (start <= end && !IsValidJsonEnd(data[end]))
        {
            end--;
        }

        while (start <= end && !IsValidJsonStart(data[start]))
        {
            start++;
        }

        // With no boundary byte found, the whole array comes back as (0, Length), which is (0, 0)
        // for an empty array.
        if (start > end)
        {
            Log.Warning("Json is malformed, does not contain any valid chars");
            return (0, data.Length);
        }

        return (start, end - start + 1);
    }

    private static bool IsValidJsonEnd(byte b)
    {
        return b is (byte)'}'
            or (byte)']'
            or (byte)'"'
            or (byte)'e' // end of boolean
            or (byte)'l' // end of null
            or >= (byte)'0' and <= (byte)'9';
    }

    private static bool IsValidJsonStart(byte b)
    {
        return b is (byte)'{'
            or (byte)'['
            or (byte)'"'
            or (byte)'t' // start of true
            or (byte)'f' // start of false
            or (byte)'n' // start of null
            or (byte)'-'
            or >= (byte)'0' and <= (byte)'9';
    }
}
