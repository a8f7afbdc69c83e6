/*
 * Turns an ErrorCode into a short user-facing message. The two file-store-related remote-update
 * failures both map to "File Store Service not available". Every other code, including any code
 * added to the enum later, falls through to the generic internal-server-error text.
 */
using System.Collections.Concurrent;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class ErrorCodeToMessageMapper
{
    public static string Map(ErrorCode code)
    {
        if (code == ErrorCode.PaRemoteUpdateFailedPortableFileStoreInstallerLinkInNotAvailable)
        {
            return "File Store Service not available";
        }
        else if (code == ErrorCode.PaRemoteUpdateFailedFileStoreRootCertificateNotAvailable)
        {
            return "File Store Service not available";
        }
        else
        {
            return "Internal server error";
        }
    }
}
