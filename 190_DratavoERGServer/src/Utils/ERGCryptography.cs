using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Dratavo.ERG.Common;
using Dratavo.ERG.Infrastructure;
using Dratavo.ERG.Server.Server;

namespace Dratavo.ERG.Server.Utils
{
    /// <summary>
    /// Ciphers of the device channel. The device sends its 128-bit session key encrypted with the
    /// proxy's RSA public key (OAEP); after that every message in either direction is one or more
    /// frames: a 16-byte header holding the encrypted decimal length of the payload, then the
    /// payload, both AES-CBC with PKCS7 padding and the session key as key and IV.
    /// </summary>
    public static class ERGCryptography
    {
        private const int HeaderSize = 16;

        /// <summary>
        /// Builds the cipher for a session key; the key doubles as the IV.
        /// </summary>
        public static RijndaelManaged GenerateRijndael(byte[] key)
        {
            return new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                Key = key,
                IV = key
            };
        }

        /// <summary>
        /// Decrypts data with the proxy's private key from the key container.
        /// </summary>
        public static byte[] RSADecrypt(byte[] data, bool doOAEPPadding, IKeyManager keyManager)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(keyManager.GetPrivateKey(Constants.KeyContainerName));
                return rsa.Decrypt(data, doOAEPPadding);
            }
        }

        /// <summary>
        /// Decrypts one whole ciphertext (no frame header).
        /// </summary>
        public static byte[] Decrypt(byte[] data, RijndaelManaged rijndael)
        {
            using (ICryptoTransform decryptor = rijndael.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Encrypts the first length bytes of data as one frame.
        /// </summary>
        public static byte[] Encrypt(byte[] data, RijndaelManaged rijndael, int length, out int encryptedLength)
        {
            byte[] payload;
            byte[] header;
            using (ICryptoTransform encryptor = rijndael.CreateEncryptor())
            {
                payload = encryptor.TransformFinalBlock(data, 0, length);
            }
            using (ICryptoTransform encryptor = rijndael.CreateEncryptor())
            {
                byte[] size = Encoding.ASCII.GetBytes(payload.Length.ToString(CultureInfo.InvariantCulture));
                header = encryptor.TransformFinalBlock(size, 0, size.Length);
            }

            byte[] frame = new byte[header.Length + payload.Length];
            Buffer.BlockCopy(header, 0, frame, 0, header.Length);
            Buffer.BlockCopy(payload, 0, frame, header.Length, payload.Length);
            encryptedLength = frame.Length;
            return frame;
        }

        /// <summary>
        /// Decrypts the whole frames among the first length bytes of data. A frame cut off by the
        /// end of a receive is kept in the state's cumulative buffer (offsetValue bytes, lengthToRead
        /// the full frame size once its header is in) and completed by the next call.
        /// </summary>
        public static byte[] Decrypt(byte[] data, RijndaelManaged rijndael, int length, out int decryptedLength, StateObject state)
        {
            byte[] pending = new byte[state.offsetValue + length];
            if (state.offsetValue > 0)
            {
                Buffer.BlockCopy(state.cumulativeBuffer, 0, pending, 0, state.offsetValue);
            }
            Buffer.BlockCopy(data, 0, pending, state.offsetValue, length);

            using (MemoryStream plain = new MemoryStream())
            {
                int position = 0;
                state.lengthToRead = 0;
                while (pending.Length - position >= HeaderSize)
                {
                    byte[] header = new byte[HeaderSize];
                    Buffer.BlockCopy(pending, position, header, 0, HeaderSize);
                    int payloadLength = int.Parse(Encoding.ASCII.GetString(Decrypt(header, rijndael)), CultureInfo.InvariantCulture);
                    if (pending.Length - position - HeaderSize < payloadLength)
                    {
                        state.lengthToRead = HeaderSize + payloadLength;
                        break;
                    }

                    using (ICryptoTransform decryptor = rijndael.CreateDecryptor())
                    {
                        byte[] payload = decryptor.TransformFinalBlock(pending, position + HeaderSize, payloadLength);
                        plain.Write(payload, 0, payload.Length);
                    }
                    position += HeaderSize + payloadLength;
                }

                state.offsetValue = pending.Length - position;
                if (state.offsetValue > 0)
                {
                    if (state.cumulativeBuffer == null || state.cumulativeBuffer.Length < state.offsetValue)
                    {
                        Array.Resize(ref state.cumulativeBuffer, state.offsetValue);
                    }
                    Buffer.BlockCopy(pending, position, state.cumulativeBuffer, 0, state.offsetValue);
                }

                decryptedLength = (int)plain.Length;
                return plain.ToArray();
            }
        }
    }
}
