/*
 * Hashes UTF-8 text or stream contents with SHA-512 or SHA-256 and returns the digest as lowercase
 * hex. Each public method passes a new algorithm instance and a hashing delegate to one shared
 * formatter, which disposes the algorithm.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dratavo.IoT.NetStandardCommon.Extensions;

namespace Dratavo.IoT.NetStandardCommon.Encryption
{
    public class HashHelper
    {
        #region Public methods

        public static string ComputeSha512Hash( string data )
        {
            return ComputeHash( SHA512.Create(), x => x.ComputeHash( Encoding.UTF8.GetBytes( data ) ) );
        }

        public static string ComputeSha512Hash( Stream data )
        {
            // Hashes from the stream's current position to its end and leaves the position there.
            return ComputeHash( SHA512.Create(), x => x.ComputeHash( data ) );
        }

        public static string ComputeSha256Hash( string data )
        {
            return ComputeHash( SHA256.Create(), x => x.ComputeHash( Encoding.UTF8.GetBytes( data ) ) );
        }

        public static string ComputeSha256Hash( Stream data )
        {
            return ComputeHash( SHA256.Create(), x => x.ComputeHash( data ) );
        }

        #endregion

        private static string ComputeHash( HashAlgorithm algorithm, System.Func<HashAlgorithm, byte[]> computeFunc )
        {
            using (algorithm)
            {
                // Writes two hex digits per byte: 128 characters for SHA-512 and 64 for SHA-256.
                return string.Concat( from b in computeFunc( algorithm ) select b.ToString( "x2" ) );
            }
        }
    }
}
