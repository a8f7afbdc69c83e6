namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Turns error codes into text for users, so internal details never reach the client.
    /// </summary>
    public class ErrorCodeToMessageMapper
    {
        /// <summary>
        /// Map error code to message for better user experience
        /// </summary>
        public static string Map(ErrorCode code)
        {
            // Only the two File Store failures get a specific message. Any other code, including
            // new ones, falls back to the generic text.
            if (code == ErrorCode.PaRemoteUpdateFailedPortableFileStoreInstallerLinkInNotAvailable ||
                code == ErrorCode.PaRemoteUpdateFailedFileStoreRootCertificateNotAvailable)
                return "File Store Service not available";
            
            return "Internal server error";
        }
    }
}
