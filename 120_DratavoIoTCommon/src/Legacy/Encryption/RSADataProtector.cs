/*
 * Encrypts and decrypts small byte arrays with RSA using OAEP padding, under a named key container
 * in the machine key store. The constructor resolves the container name, falling back to the
 * static ProcessKeyContainerName, so that property has to be set before any instance is built.
 * Encrypt and Decrypt share the resulting CspParameters and open a fresh provider over the same
 * persisted container on each call. Null input gives null, empty input gives an empty array, and
 * any failure is logged and returned as null. The stream methods are not supported and throw.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;
using log4net;
using Dratavo.IoT.NetStandardCommon.Encryption;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.Common.Legacy.Encryption
{
    public class RSADataProtector : BaseDataProtector
    {
        public RSADataProtector( string purpose, RSAProcessKeyContainerName processKeyContainerName = RSAProcessKeyContainerName.UseProcessDefinedKeyContainer ) : base( purpose, log: Log.Wrap() )
        {
            // The default enum value defers to the process-wide setting read at this moment, so
            // changing ProcessKeyContainerName later does not affect instances already built.
            var keyContainerName = processKeyContainerName == RSAProcessKeyContainerName.UseProcessDefinedKeyContainer
                ? ProcessKeyContainerName
                : processKeyContainerName;

            if( keyContainerName == RSAProcessKeyContainerName.Unknown )
            {
                Log.Error( "Key container name for the process was not specified on startup" );
                // Returning early leaves keyParameters null, which makes every later Encrypt or
                // Decrypt log and return null.
                return;
            }

            keyName = keyContainerName.ToString();
            // The enum name becomes the container name, so every instance resolving to the same
            // value shares one persisted key pair.
            keyParameters = new CspParameters
            {
                KeyContainerName = keyName,
                Flags = CspProviderFlags.UseMachineKeyStore,
                CryptoKeySecurity = new CryptoKeySecurity()
            };

            // Only the account running this process, the local administrators and SYSTEM (the
            // services' account) get full control of the machine-store key.
            foreach( var owner in new[] { WindowsIdentity.GetCurrent().User, new SecurityIdentifier( WellKnownSidType.BuiltinAdministratorsSid, null ), new SecurityIdentifier( WellKnownSidType.LocalSystemSid, null ) } )
            {
                keyParameters.CryptoKeySecurity.SetAccessRule( new CryptoKeyAccessRule( owner, CryptoKeyRights.FullControl, AccessControlType.Allow ) );
            }
        }

        private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        private readonly string keyName;

        private readonly CspParameters keyParameters;

        //be sure so set the appropriate keyname for the process
        public static RSAProcessKeyContainerName ProcessKeyContainerName { get; set; } = RSAProcessKeyContainerName.Unknown;

        public override byte[] Encrypt( byte[] clearBytes )
        {
            // Null and empty inputs are answered before the key is checked, so they never produce
            // a key-container error.
            if( clearBytes == null ) return null;

            if( clearBytes.Length == 0 ) return new byte[0];

            if( keyParameters == null )
            {
                Log.Error( "Key container name for the process was not specified on startup" );
                return null;
            }

            try
            {
                // Opening the provider with a named container loads that key pair, or creates and
                // persists it if the container does not yet exist.
                using var rsa = new RSACryptoServiceProvider( keyParameters );
                // Passing true selects OAEP padding, so Decrypt must also use OAEP, and input
                // longer than the key allows throws and ends as null.
                return rsa.Encrypt( clearBytes, true );
            }
            catch( Exception ex )
            {
                Log.Error( "Error occurred during encryption: " + ex.Message );
            }

            return null;
        }

        public override byte[] Decrypt( byte[] encryptedBytes )
        {
            if( encryptedBytes == null ) return null;

            if( encryptedBytes.Length == 0 ) return new byte[0];

            if( keyParameters == null )
            {
                Log.Warn( "Key container name for the process was not specified on startup" );
                return null;
            }

            try
            {
                using var rsa = new RSACryptoServiceProvider( keyParameters );
                // Data encrypted under another container or another machine's store fails here,
                // and the caller gets null instead of an exception.
                return rsa.Decrypt( encryptedBytes, true );
            }
            catch( Exception ex )
            {
                Log.Warn( "Error occurred during decryption: " + ex.Message );
            }

            return null;
        }

        /// <summary>
        /// Callers of BaseDataProtector's stream API get NotSupportedException from this protector.
        /// </summary>
        public override Task<Stream> DecryptFromStreamAsync( Stream protectedStream )
        {
            throw new NotSupportedException();
        }

        public override Task<Stream> EncryptToStreamAsync( Stream protectedStream )
        {
            throw new NotSupportedException();
        }
    }
}
