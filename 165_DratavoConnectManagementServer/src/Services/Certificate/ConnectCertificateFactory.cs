/*
 * Creates unsaved ConnectCertificate records that describe custom HTTP certificates for the
 * management server and file store. These records hold metadata only and no certificate bytes.
 * Every record is linked to the CC component over HTTP, starts inactive and undeployed, and is
 * stamped with the current local time. Each method sets its own fixed file name and label.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public class ConnectCertificateFactory
{
    /// <summary>
    /// Builds the management server's HTTP server certificate entry. Only this entry sets
    /// RootCertificateThumbprint explicitly, to null.
    /// </summary>
    public static ConnectCertificate CreateMsHttpCertificate(string? linkedSystemRootThumbprint)
    {
        return new ConnectCertificate
        {
            RootCertificateThumbprint = null,
            LinkedRootCertificateThumbprint = linkedSystemRootThumbprint,
            Component = ComponentType.MS.ToString(),
            ComponentConnectedTo = ComponentType.CC.ToString(),
            CertificateType = CertificateType.server.ToString(),
            Protocol = Protocol.Http.ToString(),
            FileName = "custom_http_ms.pfx",
            IsActive = false,
            IsDeployed = false,
            UploadedTimeStamp = DateTimeOffset.Now,
            Label = "Management Server Custom HTTP Certificate"
        };
    }

    /// <summary>
    /// Builds the file store's root certificate entry, of type root, stored under root_http_fs.pfx.
    /// </summary>
    public static ConnectCertificate CreateFsHttpRootCertificate(string? linkedSystemRootThumbprint)
    {
        return new ConnectCertificate
        {
            LinkedRootCertificateThumbprint = linkedSystemRootThumbprint,
            Component = ComponentType.FS.ToString(),
            ComponentConnectedTo = ComponentType.CC.ToString(),
            CertificateType = CertificateType.root.ToString(),
            Protocol = Protocol.Http.ToString(),
            FileName = "root_http_fs.pfx",
            IsActive = false,
            IsDeployed = false,
            UploadedTimeStamp = DateTimeOffset.Now,
            Label = "FileStore Custom Root HTTP Certificate"
        };
    }

    /// <summary>
    /// Builds the file store's server certificate entry, which differs from the root entry only in
    /// type, file name and label.
    /// </summary>
    public static ConnectCertificate CreateFsHttpServerCertificate(string? linkedSystemRootThumbprint)
    {
        return new ConnectCertificate
        {
            LinkedRootCertificateThumbprint = linkedSystemRootThumbprint,
            Component = ComponentType.FS.ToString(),
            ComponentConnectedTo = ComponentType.CC.ToString(),
            CertificateType = CertificateType.server.ToString(),
            Protocol = Protocol.Http.ToString(),
            FileName = "custom_http_fs.pfx",
            IsActive = false,
            IsDeployed = false,
            UploadedTimeStamp = DateTimeOffset.Now,
            Label = "FileStore Custom HTTP Certificate"
        };
    }
}
