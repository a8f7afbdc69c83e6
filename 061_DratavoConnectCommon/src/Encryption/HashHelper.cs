using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.Connect.Common.Encryption
{
	public class HashHelper
	{ 

		/// <summary>
		/// Size of the pooled buffer used for each read; the pool may hand back a larger array.
		/// </summary>
		private static readonly int bufferSize = 36864;
		/// <summary>
		/// Computes a SHA512 hash of the given string
		/// </summary>
		/// <param name="data">The string to hash</param>
		public static string ComputeSha512Hash(string data)
		{
			return ComputeHash(SHA512.Create(), algorithm => algorithm.ComputeHash(Encoding.UTF8.GetBytes(data)));
		}

		/// <summary>
		/// Computes a SHA512 hash of the given stream
		/// </summary>
		/// <param name="data">The stream to hash</param>
		public static string ComputeSha512Hash(Stream data)
		{
			// Hashes from the stream's current position to its end and leaves the stream at the
			// end.
			return ComputeHash(SHA512.Create(), (algorithm) => algorithm.ComputeHash(data));
		}

		/// <summary>
		/// Computes a SHA256 hash of the given string
		/// </summary>
		/// <param name="data">The string to hash</param>
		public static string ComputeSha256Hash(string data)
		{
			return ComputeHash(SHA256.Create(), algorithm => algorithm.ComputeHash(Encoding.UTF8.GetBytes(data)));
		}

		/// <summary>
		/// Computes a SHA256 hash of the UTF-8 bytes of the given string, as base64
		/// </summary>
		public static string ComputeSha256HashAsBase64(string data)
		{
			return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(data)));
		}

		/// <summary>
		/// Computes a SHA256 hash of the given data
		/// </summary>
		/// <param name="data">The data to hash</param>
		public static string ComputeSha256Hash(byte[] data)
		{
			return ComputeHash(SHA256.Create(), algorithm => algorithm.ComputeHash(data));
		}

		/// <summary>
		/// Computes a SHA256 hash of the given stream
		/// </summary>
		/// <param name="data">The stream to hash</param>
		public static string ComputeSha256Hash(Stream data)
		{
			return ComputeHash(SHA256.Create(), (algorithm) => algorithm.ComputeHash(data));
		}

		private static string ComputeHash(
			HashAlgorithm algorithm,
			Func<HashAlgorithm, byte[]> computeFunc)
		{
			using (algorithm)
			{
				var hash = computeFunc(algorithm);
				// Produces lowercase hex, two characters per byte, e.g. 64 characters for SHA-256
				// and 128 for SHA-512.
				return string.Concat(hash.Select(x => x.ToString("x2")));
			}
		}

		/// <summary>
		/// Buffers a source stream to memory while computing and verifying its SHA256 in a single pass.
		/// Only the bytes copied out are hashed; shared pool sizing won't inflate length.
		/// </summary>
		/// <param name="source">Source stream to read from (asynchronously).</param>
		/// <param name="expectedSha256Hex">Expected SHA256 as hex (case-insensitive). If null/empty, no verification is performed.</param>
		/// <param name="cancellationToken">Cancellation token for the copy loop.</param>
		/// <param name="preallocateCapacity">Optional capacity for the MemoryStream to reduce re-allocations.</param>
		/// <returns>A rewound MemoryStream (Position = 0) containing the downloaded bytes.</returns>
		public static async Task<MemoryStream> BufferAndVerifyAsync(
			Stream source,
			string? expectedSha256Hex,
			CancellationToken cancellationToken,
			int? preallocateCapacity = null)
		{
			using var sha256 = SHA256.Create();
			
			// Only a positive capacity hint is used; null or zero falls back to a growable stream.
			var bufferStream = preallocateCapacity is > 0
				? new MemoryStream(preallocateCapacity.Value)
				: new MemoryStream();
			
			var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(bufferSize);
			try
			{
				int read;
				// Reads up to the whole rented array, which can exceed bufferSize; only the read
				// count is hashed and written.
				while ((read = await source.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken)) > 0)
				{
					sha256.TransformBlock(buffer, 0, read, null!, 0);
					await bufferStream.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
				}
				// Finalizing with an empty block is required before Hash is available.
				sha256.TransformFinalBlock([], 0, 0);
				
				// Convert.ToHexString gives uppercase, so the comparison below ignores case and
				// trims the expected value.
				var actualHex = Convert.ToHexString(sha256.Hash ?? []);
				if (!string.IsNullOrWhiteSpace(expectedSha256Hex))
				{
					var expectedTrim = expectedSha256Hex.Trim();
					// On mismatch the buffered stream is neither returned nor disposed by this
					// method.
					if (!string.Equals(actualHex, expectedTrim, StringComparison.OrdinalIgnoreCase))
						throw new InvalidOperationException("SHA256 mismatch");
				}

				// Rewind for consumers
				bufferStream.Position = 0;
				return bufferStream;
			}
			finally
			{
				System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
			}
		}
	}
}
