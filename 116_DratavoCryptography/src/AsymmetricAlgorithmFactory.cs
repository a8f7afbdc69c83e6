using System.Security.Cryptography;

namespace Dratavo.Cryptography
{
    /// <summary>
    /// Creates RSA keys in named CryptoAPI key containers, which CertEnroll can open by name (Windows only).
    /// </summary>
    public static class AsymmetricAlgorithmFactory
    {
        /// <summary>
        /// PROV_RSA_AES, the enhanced RSA and AES provider, which can sign with SHA-2.
        /// </summary>
        private const int DefaultProviderType = 24;

        /// <summary>
        /// Creates an RSACryptoServiceProvider in a user key container of the default provider type.
        /// </summary>
        public static AsymmetricAlgorithm CreateRSAServiceProvider(int keySize, string containerUniqueId)
        {
            return CreateRSAServiceProvider(keySize, containerUniqueId, DefaultProviderType, false);
        }

        /// <summary>
        /// Creates an RSACryptoServiceProvider whose key lives in the named container; the container is deleted when
        /// the provider is disposed, since the key is not persisted.
        /// </summary>
        public static AsymmetricAlgorithm CreateRSAServiceProvider(int keySize, string containerUniqueId, int providerType, bool machineContext)
        {
            var flags = CspProviderFlags.NoPrompt;
            if (machineContext)
            {
                flags |= CspProviderFlags.UseMachineKeyStore;
            }

            var cspParameters = new CspParameters
            {
                Flags = flags,
                KeyContainerName = containerUniqueId,
                ProviderType = providerType,
                KeyNumber = 1
            };

            return new RSACryptoServiceProvider(keySize, cspParameters) { PersistKeyInCsp = false };
        }
    }
}
