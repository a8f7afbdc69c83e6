using System;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.Cryptography.Scep.Transaction
{
    /// <summary>
    ///     Represents a random 16-byte byte stream used to uniquely identify an individual request/reply pair.
    /// </summary>
    public class Nonce
    {
        /// <summary>
        /// Length used only by NextNonce; the byte[] constructor accepts any length.
        /// </summary>
        private const int NonceLength = 16;

        /// <summary>
        /// One shared cryptographic generator serves all nonces.
        /// </summary>
        private static readonly RandomNumberGenerator Randomizer = RandomNumberGenerator.Create();
        private readonly byte[] _nonce;

        /// <summary>
        ///     Creates a nonce from the given bytes.
        /// </summary>
        /// <param name="nonce">The nonce for this reply.</param>
        public Nonce(byte[] nonce)
        {
            // The array is kept by reference, so later changes by the caller to it alter this
            // nonce and its hash code.
            _nonce = nonce;
        }

        /// <summary>
        ///     Returns the next nonce using a random number generator.
        /// </summary>
        /// <returns>Next nonce.</returns>
        public static Nonce NextNonce()
        {
            var bytes = new byte[NonceLength];
            Randomizer.GetBytes(bytes);

            return new Nonce(bytes);
        }

        /// <summary>
        ///     Returns a new nonce array which is not a referenced to the internal array. We don't want the caller sending
        ///     the internal reference.
        /// </summary>
        /// <returns>Nonce Byte Array</returns>
        public byte[] GetBytes()
        {
            var nonce = new byte[_nonce.Length];
            // The copy keeps callers from mutating the stored bytes through the returned array.
            Array.Copy(_nonce, nonce, _nonce.Length); // copy data to newly created array
            return nonce;
        }

        /// <summary>
        ///     Returns a string representation of the nonce.
        /// </summary>
        /// <returns>Nonce string</returns>
        public override string ToString()
        {
            // Random bytes are seldom valid UTF-8, so the text shown is not a reliable rendering
            // of the value.
            return string.Format("Nonce[{0}]", Encoding.UTF8.GetString(_nonce));
        }

        /// <summary>
        ///     The equals method. An <see cref="Object" /> is essentially equal to another if the underlying nonce is the same.
        /// </summary>
        /// <param name="obj">The other instance to compare.</param>
        /// <returns>True if the instances are equal, false otherwise.</returns>
        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Content comparison, so two nonces built from equal bytes are equal even as separate
            // objects.
            return obj is Nonce o && _nonce.AsSpan().SequenceEqual(o._nonce);
        }

        /// <summary>
        ///     Gets a hash code of the nonce.
        /// </summary>
        /// <returns>A hash code computed from the nonce bytes.</returns>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            // Hashing the bytes keeps GetHashCode consistent with the content-based Equals.
            hash.AddBytes(_nonce);
            return hash.ToHashCode();
        }
    }
}
