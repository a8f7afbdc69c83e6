/*
 * Base for services that call an API over HTTP: Initialize stores the active instance credentials
 * and builds the shared HttpClient, and MakeSignInStepAsync signs in through that same client with
 * those credentials. The parameterless constructor leaves both fields null, so a subclass using it
 * must call Initialize before signing in.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.OAuthAuthorize;

namespace Dratavo.Connect.Installer.Common.Services;

public class MsApiBasedServiceBase
{
    private static readonly ILogger Log = Serilog.Log.ForContext<MsApiBasedServiceBase>();
    protected HttpClient HttpClient = null!;
    protected ActiveInstanceCredentialsDto activeInstanceCredentialsDto = null!;

    public MsApiBasedServiceBase()
    {
    }

    public MsApiBasedServiceBase(ActiveInstanceCredentialsDto credentialsDto)
    {
        Initialize(credentialsDto);
    }

    protected void Initialize(ActiveInstanceCredentialsDto credentialsDto)
    {
        activeInstanceCredentialsDto = credentialsDto;
        var handler = new CertificateHandler("MsApiBasedServiceBase cert handler");
        // With a root certificate, server certificates are checked by the certificate handler's
        // callback after that certificate is added as a CA; without one, the client uses default
        // validation and a warning is logged.
        if (credentialsDto.RootCertificate != null)
        {
            handler.AddCACertificate(credentialsDto.RootCertificate);
            var httpClientHandler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = handler.ValidateCertificateIgnoreRemoteAddress
            };
            HttpClient = new HttpClient(httpClientHandler);
        }
        else
        {
            Log.Warning("Active MS connection does not use custom root certificate");
            HttpClient = new HttpClient();
        }
    }


    protected async Task<bool> MakeSignInStepAsync(CancellationToken cancellationToken = default)
    {
        var activeInstance = activeInstanceCredentialsDto;
        await OAuthAuthorizer.SignInAsync(HttpClient, activeInstance.BaseUrl, activeInstance.UserName,
            activeInstance.UserPassword, activeInstance.ClientId, activeInstance.ClientSecret, cancellationToken).ConfigureAwait(false);
        // True is returned whenever SignInAsync completes; any exception it throws propagates to
        // the caller instead.
        return true;
    }
}
