using System.Security.Cryptography;

namespace Dratavo.Cryptography.Encryption
{
    /// <summary>
    /// Hash algorithm extensions.
    /// </summary>
    internal static class HashExtensions
    {
        /// <summary>
        /// Adds the input to the hash and advances to the next input block.
        /// </summary>
        /// <param name="hash">
        /// The hash algorithm.
        /// </param>
        /// <param name="data">
        /// Coded input.
        /// </param>
        public static void AppendData(this HashAlgorithm hash, byte[] data)
        {
            // A null output buffer means only the hash state is updated and nothing is copied out.
            // A null data array throws when Length is read.
            hash.TransformBlock(data, 0, data.Length, null, 0);
        }

        /// <summary>
        /// Adds the input to the hash and advances to the next input block.
        /// </summary>
        /// <param name="hash">
        /// The hash algorithm.
        /// </param>
        /// <param name="data">
        /// Coded input.
        /// </param>
        /// <param name="offset">
        /// The offset to advance to the next input block.
        /// </param>
        /// <param name="length">
        /// The length to advance to the next input block.
        /// </param>
        public static void AppendData(this HashAlgorithm hash, byte[] data, int offset, int length)
        {
            // This works like the overload above but on a slice, so offset and length must lie
            // within data.
            hash.TransformBlock(data, offset, length, null, 0);
        }

        /// <summary>
        /// Computes and retrieve the hash.
        /// </summary>
        /// <param name="hash">
        /// The hash algorithm.
        /// </param>
        public static byte[] GetHashAndReset(this HashAlgorithm hash)
        {
            // An empty final block completes the hash over everything appended so far. Hash is
            // only valid after this call.
            hash.TransformFinalBlock(System.Array.Empty<byte>(), 0, 0);
            return hash.Hash;
        }
    }
}
