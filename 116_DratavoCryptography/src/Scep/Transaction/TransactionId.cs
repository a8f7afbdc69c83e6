using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Dratavo.Cryptography.Scep.Transaction
{
    public class TransactionId
    {
        private static long _idSource;

        private readonly byte[] _id;

        /// <summary>
        /// The starting counter is random. Math.Abs throws OverflowException if the random value is
        /// long.MinValue.
        /// </summary>
        static TransactionId()
        {
            var seed = new byte[8];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(seed);
                _idSource = Math.Abs(BitConverter.ToInt64(seed, 0));
            }
        }

        public TransactionId(byte[] id)
        {
            _id = id;
        }

        private TransactionId()
        {
            // Interlocked keeps ids unique across threads. "X16" gives 16 uppercase hex digits,
            // for example 255 becomes "00000000000000FF", which is then ASCII-encoded.
            _id = Encoding.ASCII.GetBytes(Interlocked.Increment(ref _idSource).ToString("X16"));
        }

        public static TransactionId Create()
        {
            return new TransactionId();
        }

        public override string ToString()
        {
            return Encoding.ASCII.GetString(_id);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            if (obj == null || obj.GetType() != typeof(TransactionId))
            {
                return false;
            }

            TransactionId other = (TransactionId) obj;

            return _id.SequenceEqual(other._id);
        }

        /// <summary>
        /// The hash is computed from the contents of the array, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return _id.Aggregate(17, (hash, b) => unchecked(hash * 31 + b));
        }
    }
}
