/*
 * Encrypts and decrypts byte arrays with a data key in a self-describing layout: a 4-byte header,
 * then the IV, then the ciphertext. The key's algorithm selects both the expected header and the
 * cipher factory, so Decrypt must receive a key of the same algorithm and bytes as Encrypt used.
 * Decrypt parses the header from the data and rejects it unless it matches the one expected for
 * the key. It then reads the IV and streams the rest through the decryptor.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Dratavo.SensitiveDataProtection.Model;

internal sealed class SensitiveDataEncryptionServiceEngine : ISensitiveDataEncryptionService
{
    /// <summary>
    /// Only these two algorithms can encrypt or decrypt; GetAlgorithmFactory throws for any other.
    /// </summary>
    private static readonly IDictionary<DataKeyAlgorithm, ISymmetricAlgorithmFactory> AlgorithmFactories = new Dictionary<DataKeyAlgorithm, ISymmetricAlgorithmFactory>
    {
        { DataKeyAlgorithm.Aes256, new SymmetricAlgorithmFactoryAes() },
        { DataKeyAlgorithm.TripleDes192, new SymmetricAlgorithmFactoryTripleDes() },
    };

    public byte[] Encrypt(byte[] plainData, DataKey dataKey)
    {
        if (plainData is null)
        {
            throw new ArgumentNullException(nameof(plainData));
        }

        if (plainData.Length == 0)
        {
            throw new ArgumentException("Value cannot be an empty collection.", nameof(plainData));
        }

        // Validate also throws on a null key, so no separate null check is needed here.
        dataKey.Validate();

        var header = EncryptedDataHeaderFactory.Create(dataKey.DataKeyAlgorithm);
        if (header is null)
        {
            throw new InvalidOperationException("Header is null");
        }

        using var output = new MemoryStream();

        var factory = GetAlgorithmFactory(dataKey.DataKeyAlgorithm);

        EncryptedDataHeaderSerializer.Serialize(header, output);

        // Passing a null IV makes the factory generate a fresh random IV for this call.
        using var alg = factory.Create(dataKey.KeyData!, null, header.CipherMode, header.PaddingMode);
        if (alg is null)
        {
            throw new InvalidOperationException("Failed to create Aes algorithm instance");
        }

        // Ensures the generated IV has the length the header advertises; Decrypt relies on that
        // length to find where the ciphertext starts.
        if (alg.IV.Length != header.IvLength)
        {
            throw new InvalidDataException($"Invalid IV length. Expected: {header.IvLength}, actual: {alg.IV.Length}");
        }

        // The IV is written unencrypted, directly after the header.
        output.Write(alg.IV, 0, alg.IV.Length);

        var encryptor = alg.CreateEncryptor(alg.Key, alg.IV);
        // Disposing the CryptoStream writes the final padded block, and MemoryStream.ToArray still
        // works after the stream is closed. Example: 10 plaintext bytes under AES become 16
        // ciphertext bytes, giving 4 + 16 + 16 = 36 bytes in all.
        using (var writer = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
        {
            writer.Write(plainData, 0, plainData.Length);
        }

        return output.ToArray();
    }

    public byte[] Decrypt(byte[] encryptedData, DataKey dataKey)
    {
        if (encryptedData is null)
        {
            throw new ArgumentNullException(nameof(encryptedData));
        }

        if (encryptedData.Length == 0)
        {
            throw new ArgumentException("Value cannot be an empty collection.", nameof(encryptedData));
        }

        dataKey.Validate();

        var factory = GetAlgorithmFactory(dataKey.DataKeyAlgorithm);

        using var output = new MemoryStream(encryptedData);
        // Reads the 4 header bytes and leaves the stream positioned at the IV.
        var header = EncryptedDataHeaderSerializer.Deserialize(output);

        var expectedHeader = EncryptedDataHeaderFactory.Create(dataKey.DataKeyAlgorithm);
        // The header values come from the data, so they are checked against the header expected
        // for the key's algorithm.
        if (header.CipherMode != expectedHeader.CipherMode || header.PaddingMode != expectedHeader.PaddingMode)
        {
            throw new InvalidDataException($"Unsupported cipher mode or padding mode: {header.CipherMode}, {header.PaddingMode}");
        }

        if (header.IvLength != expectedHeader.IvLength)
        {
            throw new InvalidDataException($"Invalid IV length. Expected: {expectedHeader.IvLength}, actual: {header.IvLength}");
        }

        var iv = new byte[header.IvLength];
        // After this read the stream sits at the first ciphertext byte, where the CryptoStream
        // starts reading.
        output.Read(iv, 0, header.IvLength);

        using var alg = factory.Create(dataKey.KeyData!, iv, header.CipherMode, header.PaddingMode);
        var decryptor = alg.CreateDecryptor(alg.Key, alg.IV);
        using var reader = new CryptoStream(output, decryptor, CryptoStreamMode.Read);

        // CryptoStream cannot seek, so ToArray uses its chunked loop here.
        return ToArray(reader);
    }

    private static ISymmetricAlgorithmFactory GetAlgorithmFactory(DataKeyAlgorithm keyAlgorithm)
    {
        if (!AlgorithmFactories.ContainsKey(keyAlgorithm))
        {
            throw new InvalidOperationException($"No encryptors found for algorithm '{keyAlgorithm}'");
        }

        return AlgorithmFactories[keyAlgorithm];
    }

    private static byte[] ToArray(Stream stream)
    {
        if (stream is null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        if (!stream.CanRead)
        {
            throw new ArgumentException("The stream is not readable.", nameof(stream));
        }

        // A seekable stream is read in one call sized by its Length. Any other stream is copied in
        // 4096-byte chunks until Read returns 0.
        if (stream.CanSeek)
        {
            var data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            return data;
        }

        var bufferSize = 4096;
        using var temp = new MemoryStream(bufferSize);
        var buffer = new byte[bufferSize];
        int read;

        do
        {
            read = stream.Read(buffer, 0, buffer.Length);
            if (read > 0)
            {
                temp.Write(buffer, 0, read);
            }
        }
        while (read > 0);

        return temp.ToArray();
    }
}
