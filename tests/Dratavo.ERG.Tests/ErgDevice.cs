using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.ERG.Tests
{
    /// <summary>
    /// The device side of the ERG channel, as the Surf browser's proxy client speaks it: fetch the
    /// public key, send an RSA-encrypted AES session key, then send frames (16-byte encrypted length
    /// header + AES-CBC payload, key = IV = session key) prefixed with the device token.
    /// </summary>
    public sealed class ErgDevice
    {
        private readonly int _port;
        private byte[] _sessionKey;

        public string Token { get; private set; }

        public ErgDevice(int port)
        {
            _port = port;
        }

        public Socket Connect()
        {
            // Blocking reads fail after 20 seconds instead of hanging a test when the server never
            // closes.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 20000 };
            socket.Connect(IPAddress.Loopback, _port);
            return socket;
        }

        /// <summary>Returns the whole answer to a plain request (read until the server closes).</summary>
        public byte[] Exchange(byte[] request)
        {
            using (Socket socket = Connect())
            {
                socket.Send(request);
                // Reads continue until the server closes. Each exchange opens a fresh connection
                // for a single request.
                return ReadToEnd(socket);
            }
        }

        public string GetPublicKey()
        {
            string response = Encoding.ASCII.GetString(Exchange(Encoding.ASCII.GetBytes("GET http://server.com/clear  HTTP/1.1")));
            Assert200(response);
            // The body after the first blank line is the public key, "modulus;exponent" in base64.
            return response.Substring(response.IndexOf("\r\n\r\n") + 4);
        }

        /// <summary>Sends a new session key under the given public key ("modulus;exponent"); returns the status line.</summary>
        public string ExchangeSessionKey(string publicKey)
        {
            string[] parts = publicKey.Split(';');
            // The 16 random bytes give an AES-128 key, which also serves as the IV.
            _sessionKey = RandomNumberGenerator.GetBytes(16);
            byte[] encryptedKey;
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(parts[0]), Exponent = Convert.FromBase64String(parts[1]) });
                encryptedKey = rsa.Encrypt(_sessionKey, RSAEncryptionPadding.OaepSHA1);
            }

            // The header ends at "session: " and the encrypted key bytes follow raw, with no line
            // terminator.
            byte[] head = Encoding.ASCII.GetBytes("GET http://server.com/ipv HTTP/1.1\r\nipaddress: 127.0.0.1\r\nsession: ");
            string response = Encoding.ASCII.GetString(Exchange(Concat(head, encryptedKey)));
            int body = response.IndexOf("\r\n\r\n");
            // The token is the body and prefixes every later frame. Without a blank line IndexOf
            // returns -1, and Substring(0, -1) throws ArgumentOutOfRangeException.
            Token = response.Substring(body + 4);
            return response.Substring(0, body);
        }

        /// <summary>Key exchange followed by the device check for deviceId; returns the decrypted answer.</summary>
        public string Register(string deviceId)
        {
            ExchangeSessionKey(GetPublicKey());
            return Decrypt(Exchange(Encrypt("GET http://server.com/dev HTTP/1.1\r\ndeviceId: " + deviceId + "\r\nHost: server.com\r\n\r\n")));
        }

        public byte[] Encrypt(string text)
        {
            byte[] payload = Aes(Encoding.ASCII.GetBytes(text), true);
            // The header is the payload length in ASCII decimal, encrypted on its own. Fewer than
            // 16 digits pad to one block, so the header is always 16 bytes. For example, a 70-byte
            // text pads to 80 bytes, and the header encrypts "80".
            byte[] header = Aes(Encoding.ASCII.GetBytes(payload.Length.ToString()), true);
            // Token, header and payload are concatenated with no separator.
            return Concat(Encoding.ASCII.GetBytes(Token), Concat(header, payload));
        }

        public string Decrypt(byte[] data)
        {
            var text = new StringBuilder();
            int position = 0;
            // The loop stops when fewer than 16 bytes remain, and those trailing bytes are
            // ignored.
            while (data.Length - position >= 16)
            {
                // int.Parse throws if the header does not decrypt to digits, and Slice throws if
                // the length runs past the end of data.
                int length = int.Parse(Encoding.ASCII.GetString(Aes(Slice(data, position, 16), false)));
                text.Append(Encoding.ASCII.GetString(Aes(Slice(data, position + 16, length), false)));
                position += 16 + length;
            }
            return text.ToString();
        }

        public static byte[] ReadToEnd(Socket socket)
        {
            var all = new MemoryStream();
            var buffer = new byte[8192];
            int read;
            while ((read = socket.Receive(buffer)) > 0)
                all.Write(buffer, 0, read);
            return all.ToArray();
        }

        private static void Assert200(string response)
        {
            // The match is on the exact status line, including " - ".
            if (!response.StartsWith("HTTP/1.1 200 - OK"))
                throw new InvalidOperationException("Unexpected answer: " + response);
        }

        /// <summary>
        /// Aes.Create defaults to CBC with PKCS7 padding. Encrypted output is a multiple of 16
        /// bytes, and decrypting with a wrong key or bad padding throws CryptographicException.
        /// </summary>
        private byte[] Aes(byte[] data, bool encrypt)
        {
            using (Aes aes = System.Security.Cryptography.Aes.Create())
            using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor(_sessionKey, _sessionKey) : aes.CreateDecryptor(_sessionKey, _sessionKey))
                return transform.TransformFinalBlock(data, 0, data.Length);
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            var part = new byte[count];
            Buffer.BlockCopy(data, offset, part, 0, count);
            return part;
        }

        private static byte[] Concat(byte[] first, byte[] second)
        {
            var all = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, all, 0, first.Length);
            Buffer.BlockCopy(second, 0, all, first.Length, second.Length);
            return all;
        }
    }
}
