namespace Dratavo.RemoteControl.Cryptography
{
    using System.Security.Cryptography;

    /// <summary>
    /// Creates instances of <see cref="AsymmetricAlgorithm" />.
    /// </summary>
    public static class AsymmetricAlgorithmFactory
    {
        /// <summary>
        /// Creates an RSACryptoServiceProvider based AsymmetricAlgorithm and imports the private key. The container is non-persistent.
        /// </summary>
        /// <param name="privateKeyBlob">The private key blob byte array, as created by <see cref="RSACryptoServiceProvider.ExportCspBlob" />.</param>
        /// <param name="providerType">The provider type to use, as per <see cref="CspParameters.ProviderType" />.</param>
        /// <param name="machineContext">
        /// If set to true, the container created is in the machine key store. This might require increased
        /// permissions since the keys can be shared by many processes. If the caller doesn't have the required permission, an instance of
        /// type <see cref="CryptographicException" /> is thrown.
        /// </param>
        /// <returns>
        /// An instance of <see cref="AsymmetricAlgorithm" />.
        /// </returns>
        /// <remarks>
        /// Implementation notes:
        /// (a) The ImportCspBlob doesn't work properly. See http://social.msdn.microsoft.com/Forums/en-US/netfxbcl/thread/c0e46560-a24e-4fa3-b7c5-d4cfeb3cd382.
        /// We use FromXmlString as the workaround.
        /// (b) Disable the provider (CSP) from persisting the container using PersistKeyInCsp.
        /// (c) In case of exceptions dispose the instance of <see cref="RSACryptoServiceProvider" />.
        /// </remarks>
        public static AsymmetricAlgorithm CreateRSAServiceProvider(byte[] privateKeyBlob, int providerType, bool machineContext)
        {
            // NoPrompt keeps the CSP from showing UI; if user interaction would be needed, a
            // CryptographicException is thrown instead.
            var flags = CspProviderFlags.NoPrompt;
            if (machineContext)
            {
                flags |= CspProviderFlags.UseMachineKeyStore;
            }

            RSACryptoServiceProvider provider;
            // A fresh GUID name gives each call its own container, so it cannot collide with or
            // overwrite another container, even in the shared machine key store.
            var cspParameters = new CspParameters
            {
                Flags = flags,
                KeyContainerName = System.Guid.NewGuid().ToString(),
                ProviderType = providerType,
            };

            provider = new RSACryptoServiceProvider(cspParameters);

            AsymmetricAlgorithm asymmetricAlgorithm = null;
            try
            {
                // Persistence is turned off before any key is imported, so disposing the provider
                // deletes this temporary container and the key is not left behind in the store.
                provider.PersistKeyInCsp = false;

                // The blob must hold a private key. ToXmlString(true) on the next line exports
                // private parameters, so a public-only blob throws there and ends up in the catch.
                provider.ImportCspBlob(privateKeyBlob);

                // http://social.msdn.microsoft.com/Forums/en-US/netfxbcl/thread/c0e46560-a24e-4fa3-b7c5-d4cfeb3cd382
                provider.FromXmlString(provider.ToXmlString(true));

                asymmetricAlgorithm = provider;
                // The caller owns the returned provider and must dispose it.
                return asymmetricAlgorithm;
            }
            catch
            {
                // Disposing on failure releases the CSP handle and, with persistence off, removes
                // the temporary container. The bare throw keeps the original stack trace.
                provider.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates an <see cref="RSACryptoServiceProvider" />.
        /// </summary>
        /// <param name="keySize">Size of the key.</param>
        /// <param name="containerUniqueId">The unique identifier of the container in which the key is created.</param>
        /// <param name="providerType">Type of the provider.</param>
        /// <param name="machineContext">
        /// If set to true, the container created is in the machine key store. This might require increased
        /// permissions since the keys can be shared by many processes. If the caller doesn't have the required permission, an instance of
        /// type <see cref="CryptographicException" /> is thrown.
        /// </param>
        /// <returns>An instance of <see cref="AsymmetricAlgorithm" />.</returns>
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

            // With PersistKeyInCsp false, disposing this provider deletes the container named by
            // containerUniqueId.
            var provider = new RSACryptoServiceProvider(keySize, cspParameters) { PersistKeyInCsp = false };

            return provider;
        }
    }
}
