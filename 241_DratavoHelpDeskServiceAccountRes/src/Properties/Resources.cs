namespace Dratavo.HelpDesk.Service.Account.RestApi.Properties
{
    using System.Resources;

    /// <summary>
    /// Strings of Resources.resx: the error messages of the OAuth provider and the MC connections.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// Created on first use. Two threads racing here may each create one, and the last
        /// assignment wins.
        /// </summary>
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The base name must match the embedded resource's full name, or lookups throw
        /// MissingManifestResourceException.
        /// </summary>
        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Dratavo.HelpDesk.Service.Account.RestApi.Properties.Resources", typeof(Resources).Assembly));

        /// <summary>
        /// Each property looks up its string at call time in the current UI culture. A key absent
        /// from the resource file yields null.
        /// </summary>
        public static string Authorization_ClientIdNotSet => ResourceManager.GetString("Authorization_ClientIdNotSet");

        public static string Authorization_InvalidClientId => ResourceManager.GetString("Authorization_InvalidClientId");

        public static string Authorization_InvalidClientSecret => ResourceManager.GetString("Authorization_InvalidClientSecret");

        public static string Authorization_InvalidCredentials => ResourceManager.GetString("Authorization_InvalidCredentials");

        public static string Authorization_NotAuthorized => ResourceManager.GetString("Authorization_NotAuthorized");

        public static string Error_MCNotRegistered => ResourceManager.GetString("Error_MCNotRegistered");

        public static string Error_NoRedirectUri => ResourceManager.GetString("Error_NoRedirectUri");

        public static string Error_NullPassword => ResourceManager.GetString("Error_NullPassword");

        public static string MCConnectionModel_FailedDecrypt_Error => ResourceManager.GetString("MCConnectionModel_FailedDecrypt_Error");

        public static string MCConnectionModel_FailedEncrypt_Error => ResourceManager.GetString("MCConnectionModel_FailedEncrypt_Error");

        public static string MCConnection_DuplicateName_Error => ResourceManager.GetString("MCConnection_DuplicateName_Error");

        public static string MCServiceTokenRequest_NullResponse => ResourceManager.GetString("MCServiceTokenRequest_NullResponse");
    }
}
