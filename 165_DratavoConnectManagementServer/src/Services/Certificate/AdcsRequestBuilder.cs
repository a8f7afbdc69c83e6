/*
 * Produces certificate request data for ADCS through an abstract builder whose subclasses report
 * whether the running OS supports them. AdcsRequestHelper picks the first supported builder from
 * its list, which holds only the CertEnroll builder, and forwards both its calls to it. If none is
 * supported, both calls throw PlatformNotSupportedException. ExtractRequesterAsync gives
 * subclasses the requester name by resolving the subject macros and reading the CN value.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public abstract class AdcsRequestBuilder
{
    private readonly X509Certificate2 enrollmentAgentCertificate;
    protected AdcsRequestBuilder(X509Certificate2 enrollmentAgentCertificate)
    {
        this.enrollmentAgentCertificate = enrollmentAgentCertificate;
    }

    public X509Certificate2 EnrollmentAgentCertificate => enrollmentAgentCertificate;

    /// <summary>
    /// Decides whether AdcsRequestHelper may pick this builder on the current system.
    /// </summary>
    public abstract bool IsSupportedByOs { get; }

    public abstract Task<KeyRequestData> GetRequestMessageAsync(CertificateTemplate certificateTemplate, IDeviceMacrosResolver macrosResolver,
        int providerType, bool machineContext, CancellationToken cancellationToken);

    /// <summary>
    /// Example: a resolved "CN=dev01, O=Org" splits on ',' into "CN=dev01" and " O=Org". The first
    /// part splits on '=' into "CN" and "dev01", and the case-insensitive name match returns
    /// "dev01". Pairs without a value are skipped. With no CN present, the unresolved template
    /// itself is returned, not the resolved subject.
    /// </summary>
    protected static async Task<string> ExtractRequesterAsync(string subjectTemplate, IDeviceMacrosResolver macrosResolver, CancellationToken cancellationToken)
    {
        var deviceSubject = await macrosResolver.ResolveAsync(subjectTemplate, cancellationToken);

        var deviceParams = deviceSubject.Split(new [] { "," }, StringSplitOptions.RemoveEmptyEntries);

        foreach (var deviceParam in deviceParams)
        {
            var param = deviceParam.Split(new [] { "=" }, StringSplitOptions.RemoveEmptyEntries);
            if (param.Length >= 2 && string.Equals(param[0].Trim(), "cn", StringComparison.OrdinalIgnoreCase))
            {
                return param[1].Trim();
            }
        }

        return subjectTemplate;
    }

}

internal class AdcsRequestHelper
{
    private readonly AdcsRequestBuilder? _requestBuilder;

    public AdcsRequestHelper(X509Certificate2 enrollmentAgentCertificate)
    {
        var builders = new AdcsRequestBuilder[]
        {
            new AdcsRequestBuilderCertEnroll(enrollmentAgentCertificate),
        };
        // Null when no builder supports the OS, which makes both methods below throw.
        _requestBuilder = builders.FirstOrDefault(b => b.IsSupportedByOs);
    }

    public X509Certificate2 GetEnrollmentAgentCertificate()
    {
        if (_requestBuilder != null)
        {
            return _requestBuilder.EnrollmentAgentCertificate;
        }

        throw new PlatformNotSupportedException();
    }

    public async Task<KeyRequestData> GetRequestMessage(CertificateTemplate certificateTemplate, IDeviceMacrosResolver macrosResolver,
        int providerType, bool machineContext,
        CancellationToken cancellationToken)
    {
        if (_requestBuilder != null)
        {
            return await _requestBuilder.GetRequestMessageAsync(certificateTemplate, macrosResolver, providerType, machineContext, cancellationToken);
        }

        throw new PlatformNotSupportedException();
    }
}
