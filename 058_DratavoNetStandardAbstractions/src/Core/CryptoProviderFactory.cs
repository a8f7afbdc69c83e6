using System;
using System.IO;
using System.Security.Cryptography;
using Amazon;
using Amazon.Runtime;
using Amazon.SimpleSystemsManagement;
using Amazon.SimpleSystemsManagement.Model;
using Dratavo.NetStandard.Abstractions.Cryptography;

namespace Dratavo.NetStandard.Cryptography
{
    /// <summary>
    /// The providers that protect secrets in settings files: the machine's DPAPI store on Windows, or
    /// an AES key kept in the AWS Systems Manager parameter store elsewhere.
    /// </summary>
    public static class CryptoProviderFactory
    {
        /// <summary>
        /// DPAPI, machine scope: only this machine can decrypt (Windows only).
        /// </summary>
        public static ICryptoProvider CreateDefaultCryptoProvider() => new DataProtectionCryptoProvider();

        /// <summary>
        /// AES-256-CBC (random IV ahead of the cipher text) with the base64 key read from the parameter
        /// <paramref name="name"/>; credentials are the given client id and secret, or the machine's AWS
        /// profile when <paramref name="awsProfile"/> is true. The endpoint follows the SDK's own settings
        /// (AWS_ENDPOINT_URL_SSM / AWS_ENDPOINT_URL).
        /// </summary>
        public static ICryptoProvider CreateCloudCryptoProvider(string region, string name, string clientId, string clientSecret, bool awsProfile)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException(nameof(name));

            var config = new AmazonSimpleSystemsManagementConfig();
            if (!string.IsNullOrWhiteSpace(region))
            {
                config.RegionEndpoint = RegionEndpoint.GetBySystemName(region);
            }

            using (var client = awsProfile
                       ? new AmazonSimpleSystemsManagementClient(config)
                       : new AmazonSimpleSystemsManagementClient(new BasicAWSCredentials(clientId, clientSecret), config))
            {
                var response = client.GetParameterAsync(new GetParameterRequest { Name = name, WithDecryption = true })
                    .GetAwaiter().GetResult();
                return new AesCryptoProvider(Convert.FromBase64String(response.Parameter.Value));
            }
        }

        private sealed class DataProtectionCryptoProvider : ICryptoProvider
        {
            public byte[] Encrypt(byte[] data) => ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine);

            public byte[] Decrypt(byte[] data) => ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
        }

        private sealed class AesCryptoProvider : ICryptoProvider
        {
            private readonly byte[] _key;

            public AesCryptoProvider(byte[] key)
            {
                _key = key;
            }

            public byte[] Encrypt(byte[] data)
            {
                using (var aes = Aes.Create())
                using (var output = new MemoryStream())
                {
                    aes.Key = _key;
                    aes.GenerateIV();
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var encryptor = aes.CreateEncryptor())
                    {
                        var cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                        output.Write(cipher, 0, cipher.Length);
                    }

                    return output.ToArray();
                }
            }

            public byte[] Decrypt(byte[] data)
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = _key;
                    var iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        return decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    }
                }
            }
        }
    }
}
