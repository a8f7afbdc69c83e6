using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.Cryptography.Scep.Transaction
{
    public class Nonce
    {
        /// <summary>
        /// Every generated nonce is 16 random bytes from a shared RandomNumberGenerator.
        /// </summary>
        private const int NonceLength = 16;
        private static readonly RandomNumberGenerator Randomizer = RandomNumberGenerator.Create();

        private readonly byte[] _nonce;

        public Nonce(byte[] nonce)
        {
            _nonce = nonce;
        }

        public static Nonce NextNonce()
        {
            var nonce = new byte[NonceLength];
            Randomizer.GetBytes(nonce);
            return new Nonce(nonce);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            var bytes = new byte[_nonce.Length];
            Array.Copy(_nonce, bytes, _nonce.Length);
            return bytes;
        }

        public override string ToString()
        {
            return string.Format("Nonce[{0}]", Encoding.UTF8.GetString(_nonce));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            Nonce other = obj as Nonce;
            return other != null && _nonce.SequenceEqual(other._nonce);
        }

        /// <summary>
        /// The hash is computed from the array contents, so two nonces that are equal by content hash
        /// the same.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            foreach (var b in _nonce)
            {
                hash = unchecked(hash * 31 + b);
            }
            return hash;
        }
    }
}
