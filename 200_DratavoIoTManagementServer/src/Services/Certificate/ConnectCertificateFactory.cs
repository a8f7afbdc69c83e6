/*
 * Creates ConnectCertificate records that describe custom HTTP certificates used by the management
 * server and the file store server toward the connect server. Each method stores enum names as
 * strings, sets a fixed file name and label, marks the record inactive and undeployed, and stamps
 * it with the local current time.
 */
using System;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Certificate;

public class ConnectCertificateFactory
{
    /// <summary>
    /// The management server record explicitly has no own root thumbprint; only the linked system
    /// root thumbprint passed in is recorded.
    /// </summary>
    public static ConnectCertificate CreateMsHttpCertificate(string linkedSystemRootThumbprint) => new ConnectCertificate
    {
        RootCertificateThumbprint = null, LinkedRootCertificateThumbprint = linkedSystemRootThumbprint, Component = ComponentType.ManagementServer.ToString(), ComponentConnectedTo = ComponentType.ConnectServer.ToString(), CertificateType = CertificateType.Endpoint.ToString(), Protocol = Protocol.Http.ToString(), FileName = "custom_http_ms.pfx", IsActive = false, IsDeployed = false,
        UploadedTimeStamp = DateTimeOffset.Now, Label = "Management Server Custom HTTP Certificate"
    };

    /// <summary>
    /// The file store root and endpoint records differ only in CertificateType, file name and
    /// label.
    /// </summary>
    public static ConnectCertificate CreateFsHttpRootCertificate(string linkedSystemRootThumbprint) => new ConnectCertificate
    {
        LinkedRootCertificateThumbprint = linkedSystemRootThumbprint, Component = ComponentType.FileStoreServer.ToString(), ComponentConnectedTo = ComponentType.ConnectServer.ToString(), CertificateType = CertificateType.Root.ToString(), Protocol = Protocol.Http.ToString(), FileName = "root_http_fs.pfx", IsActive = false,
        IsDeployed = false, UploadedTimeStamp = DateTimeOffset.Now, Label = "FileStore Custom Root HTTP Certificate"
    };

    public static ConnectCertificate CreateFsHttpServerCertificate(string linkedSystemRootThumbprint) => new ConnectCertificate
    {
        LinkedRootCertificateThumbprint = linkedSystemRootThumbprint, Component = ComponentType.FileStoreServer.ToString(), ComponentConnectedTo = ComponentType.ConnectServer.ToString(), CertificateType = CertificateType.Endpoint.ToString(), Protocol = Protocol.Http.ToString(), FileName = "custom_http_fs.pfx", IsActive = false, IsDeployed = false,
        UploadedTimeStamp = DateTimeOffset.Now, Label = "FileStore Custom HTTP Certificate"
    };
}
