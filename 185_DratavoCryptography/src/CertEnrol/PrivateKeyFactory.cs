using System;
using System.Security.Cryptography;

namespace Dratavo.Cryptography.CertEnrol
{
    /// <summary>
    /// Factory responsible for creating CertEnroll private key COM objects
    /// bound to an existing CSP key container.
    /// </summary>
    public static class PrivateKeyFactory
    {
        /// <summary>
        /// Creates a CertEnroll private key COM object.
        /// </summary>
        public static object Create(
            RSACryptoServiceProvider provider)
        {
            return Create(provider, ComObjectFactory.CreateComObject);
        }

        /// <summary>
        /// The factory parameter lets the COM creation be substituted.
        /// </summary>
        private static object Create(
            RSACryptoServiceProvider provider,
            Func<Guid, object> comFactory)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            dynamic privateKey = comFactory(ComGuids.X509PrivateKeyGuid);

            privateKey.ContainerName =
                provider.CspKeyContainerInfo.KeyContainerName;

            // The store must match the provider's, otherwise a same-named container in the other
            // store is opened.
            privateKey.MachineContext =
                provider.CspKeyContainerInfo.MachineKeyStore;

            // Open binds to the container named above, so ContainerName and MachineContext must be
            // set first; setting them after Open has no effect on which key is used.
            privateKey.Open();

            return privateKey;
        }
    }
}
