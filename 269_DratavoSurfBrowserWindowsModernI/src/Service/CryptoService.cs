/*
 * Wraps and unwraps framed AES traffic for a session, and encrypts data with an RSA public key.
 * Outgoing data goes through ReadyForEncrypt. It AES-encrypts the payload and puts a 16-byte
 * encrypted header in front, holding the ciphertext length as decimal text. Token bytes can
 * optionally go before the frame. ReadyForDecrypt walks a received byte array frame by frame: it
 * decrypts each header to learn how many ciphertext bytes follow, decrypts those, and joins the
 * plain results. Both directions use ErgSettingsProvider.SessionKey as key and IV through
 * PerformAes, which reports every failure by logging and returning null.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Service;

public class CryptoService : ICryptoService
{
    /// <summary>
    /// Initial capacity of the output buffer in ReadyForDecrypt, 16384 bytes; it grows when
    /// decrypted frames exceed it.
    /// </summary>
    private const int BufferSize = 0x4000;
    /// <summary>
    /// Size of each frame header. A decimal Int32 string is at most 11 characters, so AES with
    /// PKCS7 padding always encrypts it to exactly one 16-byte block.
    /// </summary>
    private const int HeaderSize = 16;
    private readonly ITraceLogger _logger;

    public CryptoService(ITraceLogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    ///     Encrypts the bytes with AES algorithm using provided key
    /// </summary>
    /// <param name="plainText">The plain bytes</param>
    /// <param name="key">The key used for encryption</param>
    /// <param name="initialVector">The IV used for encryption</param>
    /// <returns>The encrypted bytes, Null in case of failures</returns>
    public byte[] Encrypt(byte[] plainText, byte[] key, byte[] initialVector)
    {
        return PerformAes(plainText, key, initialVector, true);
    }

    /// <summary>
    ///     Decrypts the bytes with AES algorithm using provided key
    /// </summary>
    /// <param name="cipherText">The encrypted bytes</param>
    /// <param name="key">The key used for decryption</param>
    /// <param name="initialVector">The IV used for decryption</param>
    /// <returns>The decrypted buffer, Null in cases of failure</returns>
    public byte[] Decrypt(byte[] cipherText, byte[] key, byte[] initialVector)
    {
        return PerformAes(cipherText, key, initialVector, false);
    }

    /// <summary>
    ///     Prepares the data to be encrypted
    /// </summary>
    /// <param name="buffer">The raw bytes</param>
    /// <param name="token">the authorization token, if any</param>
    /// <returns>The encrypted bytes ready for transmitted to server</returns>
    public byte[] ReadyForEncrypt(byte[] buffer, string token, bool appendGuid)
    {
        try
        {
            // A null result from Encrypt makes the Length access below throw, which the catch
            // handles. Example: a 100-byte payload pads to 112 ciphertext bytes; the text "112"
            // encrypts to a 16-byte header, giving a 128-byte frame.
            var encryptedBuffer = Encrypt(buffer, ErgSettingsProvider.SessionKey, ErgSettingsProvider.SessionKey);
            var encryptedLength = Encrypt(ConvertIntToByteArray(encryptedBuffer.Length), ErgSettingsProvider.SessionKey,
                ErgSettingsProvider.SessionKey);
            var finalBuffer = CreateBufferReadyForEncryption(encryptedLength, encryptedBuffer);

            // The token is added only when it is non-empty and appendGuid is true; its UTF-8 bytes
            // are placed before the frame.
            if (!string.IsNullOrEmpty(token) && appendGuid)
            {
                return AppendToken(token, finalBuffer);
            }

            return finalBuffer;
        }
        catch (Exception ex)
        {
            // On any failure the caller receives the input unchanged rather than null.
            _logger.Error("Error occurred when encrypting the request: " + ex);
            return buffer;
        }
    }

    /// <summary>
    ///     Prepares the data to be decrypted
    /// </summary>
    /// <param name="encryptedData">The encrypted bytes</param>
    /// <returns>The decrypted bytes ready for client consumption</returns>
    public byte[] ReadyForDecrypt(byte[] encryptedData)
    {
        // remainingBytes counts unread input bytes, so the read position is always
        // encryptedData.Length - remainingBytes. compensationBuffer holds one frame's ciphertext,
        // compensationSize its length from the header, and compensationPtr how much of it is
        // filled. These live only for this call.
        var remainingBytes = encryptedData.Length;
        byte[] compensationBuffer = null;
        var compensationSize = 0;
        var compensationPtr = 0;
        var buffer = new byte[BufferSize];
        var tempBufferOffset = 0;

        // A frame is started only when a whole header is available. Example: 176 bytes holding a
        // 128-byte and a 48-byte frame take two passes, with headers giving 112 and 32, and end
        // with remainingBytes at 0.
        while (remainingBytes >= HeaderSize)
        {
            try
            {
                // Size zero means no frame is in progress, so the next 16 bytes are read as a
                // header and a buffer of the announced size is allocated.
                if (compensationSize == 0)
                {
                    compensationBuffer = GetCompensationBuffer(encryptedData, ref remainingBytes, ref compensationPtr,
                        ref compensationSize, compensationBuffer);
                }

                //This can happen when Multiple Encrypted message is returned.
                if (remainingBytes + compensationPtr >= compensationSize)
                {
                    // Only the bytes still missing from this frame are taken, leaving any
                    // following frame in place for the next pass.
                    var dataNeeded = compensationSize - compensationPtr;
                    Array.Copy(
                        encryptedData,
                        encryptedData.Length - remainingBytes,
                        compensationBuffer,
                        compensationPtr,
                        dataNeeded);

                    compensationPtr = compensationSize;

                    var decryptedPayload = Decrypt(compensationBuffer, ErgSettingsProvider.SessionKey,
                        ErgSettingsProvider.SessionKey);
                    if (tempBufferOffset + decryptedPayload.Length > buffer.Length)
                    {
                        // Capacity at least doubles, so a run of frames causes few reallocations.
                        Array.Resize(ref buffer, Math.Max(buffer.Length * 2, tempBufferOffset + decryptedPayload.Length));
                    }
                    Array.Copy(decryptedPayload, 0, buffer, tempBufferOffset, decryptedPayload.Length);
                    tempBufferOffset += decryptedPayload.Length;


                    // Resetting the size to zero makes the next pass read a new header.
                    compensationBuffer = null;
                    remainingBytes -= dataNeeded;
                    compensationPtr = 0;
                    compensationSize = 0;
                }
                // Indicates the empty space in the Buffer will be filled by subsequent encrypted chunks
                else
                {
                    // The input ends inside this frame, so the partial ciphertext is copied and
                    // the loop ends without decrypting it. A 100-byte input whose header announces
                    // 112 bytes therefore returns an empty array.
                    Array.Copy(
                        encryptedData,
                        encryptedData.Length - remainingBytes,
                        compensationBuffer,
                        compensationPtr,
                        remainingBytes);

                    compensationPtr += remainingBytes;
                    remainingBytes = 0;
                }
            }
            catch (Exception ex)
            {
                // A failed header or frame, including a null Decrypt result, stops processing;
                // frames decrypted before it are still returned.
                _logger.Error("Error occurred when decrypting response: " + ex);
                remainingBytes = 0;
                break;
            }
        }

        if (remainingBytes > 0)
        {
            compensationBuffer ??= new byte[remainingBytes];
            Array.Copy(
                encryptedData,
                encryptedData.Length - remainingBytes,
                compensationBuffer,
                compensationPtr,
                remainingBytes);

            compensationPtr += remainingBytes;
            remainingBytes = 0;
        }

        // Trims the growable buffer to the bytes actually written.
        return CreateBuffer(buffer, tempBufferOffset);
    }

    /// <summary>
    ///     Encrypt the message with device's RSA key
    /// </summary>
    /// <param name="input"></param>
    /// <param name="moduleKey"></param>
    /// <param name="exponentKey"></param>
    /// <returns></returns>
    public byte[] EncryptSessionWithRSA(byte[] input, string moduleKey, string exponentKey)
    {
        byte[] encryptedMessage = null;
        // Base64 decoding happens outside the try, so malformed key strings throw to the caller
        // instead of returning null.
        var decodedModule = Convert.FromBase64String(moduleKey);
        var decodedExponent = Convert.FromBase64String(exponentKey);

        try
        {
            // Only modulus and exponent are set, making this a public key that can encrypt but not
            // decrypt.
            var rsaKeyInfo = new RSAParameters
            {
                Modulus = decodedModule,
                Exponent = decodedExponent
            };

            using (var rsa = RSA.Create())
            {
                rsa.ImportParameters(rsaKeyInfo);

                // OAEP with SHA-1 limits input to the modulus size minus 42 bytes, e.g. 214 bytes
                // for a 2048-bit key; larger input throws and is logged.
                encryptedMessage = rsa.Encrypt(input, RSAEncryptionPadding.OaepSHA1);
            }
        }
        catch (Exception ex)
        {
            _logger.Error("RSA Encryption failed: " + ex);
        }

        return encryptedMessage;
    }

    /// <summary>
    /// Reads the bytes as ASCII decimal text; a null array or text that int.Parse rejects gives 0
    /// after logging.
    /// </summary>
    private int ByteArrayToInt(byte[] byteArray)
    {
        var intValue = 0;
        try
        {
            intValue = int.Parse(Encoding.ASCII.GetString(byteArray));
        }
        catch (Exception ex)
        {
            _logger.Error("Exception in ByteArrayToInt conversion. " + ex);
        }

        return intValue;
    }

    /// <summary>
    /// Shared by Encrypt and Decrypt. It checks key and IV lengths, runs one CBC/PKCS7 transform
    /// over the whole array, and returns null after logging on any failure, so callers must handle
    /// null.
    /// </summary>
    private byte[] PerformAes(byte[] data, byte[] key, byte[] iv, bool isEncrypt)
    {
        if (key is not { Length: 16 or 24 or 32 })
        {
            _logger.Error("Invalid AES key size. Key must be 128, 192, or 256 bits.");
            return null;
        }

        if (iv is not { Length: 16 })
        {
            _logger.Error("Invalid IV size. IV must be 128 bits.");
            return null;
        }

        try
        {
            using var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using var crypto = isEncrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv);
            // TransformFinalBlock handles padding: encryption always adds 1 to 16 bytes, and
            // decryption fails on ciphertext that is not whole blocks or has bad padding.
            return crypto.TransformFinalBlock(data, 0, data.Length);
        }
        catch (CryptographicException ex)
        {
            _logger.Error($"{(isEncrypt ? "Encryption" : "Decryption")} failed: {ex}");
        }
        catch (Exception ex)
        {
            _logger.Error($"Unexpected error during {(isEncrypt ? "encryption" : "decryption")}: {ex}");
        }

        return null;
    }

    private byte[] CreateBuffer(byte[] sourceBuffer, int length)
    {
        var buffer = new byte[length];
        Array.Copy(sourceBuffer, 0, buffer, 0, length);
        return buffer;
    }

    /// <summary>
    /// Decrypts the 16-byte header at the read position, moves remainingBytes past it and returns a
    /// new buffer sized by the parsed length. When compensationPtr is positive, the first header
    /// bytes come from compensationBuffer and the rest from encryptedData.
    /// </summary>
    private byte[] GetCompensationBuffer(byte[] encryptedData, ref int remainingBytes, ref int compensationPtr,
        ref int compensationSize, byte[] compensationBuffer)
    {
        var headerBuffer = new byte[HeaderSize];

        if (compensationPtr > 0)
        {
            Array.Copy(
                compensationBuffer,
                0,
                headerBuffer,
                0,
                compensationPtr);

            Array.Copy(
                encryptedData,
                encryptedData.Length - remainingBytes,
                headerBuffer,
                compensationPtr,
                HeaderSize - compensationPtr);

            var decryptedHeader = Decrypt(headerBuffer, ErgSettingsProvider.SessionKey, ErgSettingsProvider.SessionKey);

            remainingBytes = remainingBytes - (HeaderSize - compensationPtr);

            compensationSize = ByteArrayToInt(decryptedHeader);
            compensationBuffer = new byte[compensationSize];
            compensationPtr = 0;
        }
        else
        {
            Array.Copy(encryptedData, encryptedData.Length - remainingBytes, headerBuffer, 0, HeaderSize);

            var decryptedHeader = Decrypt(headerBuffer, ErgSettingsProvider.SessionKey, ErgSettingsProvider.SessionKey);
            remainingBytes = remainingBytes - HeaderSize;

            compensationSize = ByteArrayToInt(decryptedHeader);
            compensationBuffer = new byte[compensationSize];
        }

        return compensationBuffer;
    }

    /// <summary>
    /// Decimal text of the value, which ByteArrayToInt parses back after decryption.
    /// </summary>
    private byte[] ConvertIntToByteArray(int value)
    {
        return Encoding.UTF8.GetBytes(value.ToString());
    }

    /// <summary>
    /// The prefix fills the first HeaderSize bytes and the payload follows; a prefix longer than
    /// HeaderSize would make the first copy throw.
    /// </summary>
    private byte[] CreateBufferReadyForEncryption(byte[] prefix, byte[] payload)
    {
        var result = new byte[payload.Length + HeaderSize];
        Array.Copy(prefix, 0, result, 0, prefix.Length);
        Array.Copy(payload, 0, result, HeaderSize, payload.Length);
        return result;
    }

    /// <summary>
    /// Token bytes come first, followed by the whole buffer, with no separator or length field.
    /// </summary>
    private byte[] AppendToken(string token, byte[] buffer)
    {
        var tokenAsByteArray = Encoding.UTF8.GetBytes(token);
        var combinedBuffer = new byte[buffer.Length + tokenAsByteArray.Length];
        Array.Copy(tokenAsByteArray, 0, combinedBuffer, 0, tokenAsByteArray.Length);
        Array.Copy(buffer, 0, combinedBuffer, tokenAsByteArray.Length, buffer.Length);
        return combinedBuffer;
    }
}
