/*
 * Manages RSA key pairs held in named CSP key containers through a single shared instance. Each
 * method opens RSACryptoServiceProvider on the given container name. GenerateKey, GetPrivateKey,
 * GetPublicKey and DeleteKey create the container when it does not exist, GetKey only opens an
 * existing one, and DeleteKey then removes it. Keys are returned as XML strings.
 */
using Dratavo.Diagnostics;
using Dratavo.ERG.Infrastructure;
using System;
using System.Security.Cryptography;
using System.Threading;

namespace Dratavo.ERG.Server.Utils
{
    /// <summary>
    /// This is a KeyManager Class which manages all RSA Keys.
    /// </summary>
    public class KeyManager : IKeyManager
    {
        private static object lockObject = new object();

        private IProgramTrace logger;

        /// <summary>
        /// Private constructor
        /// </summary>
        private KeyManager(IProgramTrace logger)
        {
            this.logger = logger;
        }

        private static KeyManager keyManager;

        /// <summary>
        /// To get the singleton instance
        /// </summary>
        public static KeyManager GetInstance(IProgramTrace logger)
        {
            // Locking makes the null check and creation atomic, so only one instance is built; the
            // logger from the first caller is kept and later logger arguments are ignored.
            bool isLockSuccessful = false;
            try
            {
                Monitor.Enter(lockObject, ref isLockSuccessful);
                {
                    if (keyManager == null)
                    {
                        keyManager = new KeyManager(logger);
                    }
                }
            }
            finally
            {
                if (isLockSuccessful)
                {
                    Monitor.Exit(lockObject);
                }
            }
            return keyManager;
        }

        //containerName - KeyID

        /// <summary>
        /// Generate Key
        /// </summary>
        public void GenerateKey(string containerName)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            // Constructing the provider with a container name creates and persists a key there if
            // none exists, or loads the existing one, so nothing else is needed to generate it.
            RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider(new CspParameters() { KeyContainerName = containerName });
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// Get PrivateKey
        /// </summary>
        public String GetPrivateKey(string containerName)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider(new CspParameters() { KeyContainerName = containerName });
            LogHelper.LogVerboseInfo(false, logger, null);
            // Passing true includes the private parameters in the XML; GetPublicKey passes false
            // to export only the public part.
            return RSAProvider.ToXmlString(true);
        }

        /// <summary>
        /// Get Public Key
        /// </summary>
        public String GetPublicKey(string containerName)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider(new CspParameters() { KeyContainerName = containerName });
            LogHelper.LogVerboseInfo(false, logger, null);
            return RSAProvider.ToXmlString(false);
        }

        /// <summary>
        /// To Get the Key using the Key ID which was generated.
        /// </summary>
        public String GetKey(string containerName)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            // UseExistingKey makes the constructor throw when the container is missing instead of
            // creating one, so GetKey returns null for unknown IDs and never generates a key.
            CspParameters cspParms = new CspParameters()
            {
                Flags = CspProviderFlags.UseExistingKey,
                KeyContainerName = containerName
            };

            RSACryptoServiceProvider RSAProvider;
            try
            {
                RSAProvider = new RSACryptoServiceProvider(cspParms);
                LogHelper.LogVerboseInfo(false, logger, null);
                return RSAProvider.ToXmlString(false);
            }
            catch (Exception)
            {
                // The exit line is logged on both return paths so entry and exit stay paired.
                LogHelper.LogVerboseInfo(false, logger, null);
                return null;
            }
        }

        /// <summary>
        /// To Delete a Key
        /// </summary>
        public void DeleteKey(string containerName)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider(new CspParameters() { KeyContainerName = containerName });
            // Turning off persistence before Clear deletes the container from the key store; for a
            // name with no key, the constructor first creates one, which is then removed.
            RSAProvider.PersistKeyInCsp = false;
            RSAProvider.Clear();
            LogHelper.LogVerboseInfo(false, logger, null);
        }
    }
}
