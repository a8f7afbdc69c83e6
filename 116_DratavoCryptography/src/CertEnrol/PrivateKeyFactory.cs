/*
 * Opens a COM private key object over the key container of an existing RSA CSP provider, so
 * certificate request code can use that same key.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Cryptography.CertEnrol
{
    public static class PrivateKeyFactory
    {
        public static dynamic Create(RSACryptoServiceProvider provider)
        {
            dynamic privateKey = ComObjectFactory.CreateComObject(ComGuids.X509PrivateKeyGuid);
            privateKey.ContainerName = provider.CspKeyContainerInfo.KeyContainerName;
            privateKey.MachineContext = provider.CspKeyContainerInfo.MachineKeyStore;
            // Open must come after ContainerName and MachineContext, which tell it which container
            // to bind.
            privateKey.Open();
            return privateKey;
        }
    }
}
