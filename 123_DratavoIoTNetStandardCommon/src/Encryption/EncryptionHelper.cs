/*
 * Generates random 32-byte keys from one shared cryptographic random generator, returning them as
 * raw bytes or as Base64 text.
 */
using System;
using System.Security.Cryptography;
using log4net;
using System.Reflection;

namespace Dratavo.IoT.NetStandardCommon.Encryption
{
    public static class EncryptionHelper
    {
        public const int ByteKeyLength = 32;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

        #region Public methods

        public static string CreateEncryptionKey()
        {   
            // 32 bytes encode to 44 Base64 characters, ending in one '=' padding character.
            return Convert.ToBase64String(CreateEncryptionKeyBytes());
        }

        public static byte[] CreateEncryptionKeyBytes()
        {
            var key = new byte[ByteKeyLength];
            rng.GetBytes(key);
            return key;
        }

        #endregion
    }
}
