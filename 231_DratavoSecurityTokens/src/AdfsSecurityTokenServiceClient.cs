/*
 * Requests a security token from an ADFS issuer over WS-Trust and returns the issued token as an
 * XML string. The constructor only stores the issuer address, target address and optional
 * enterprise root certificate, and IssueToken does all checking and network work. IssueToken
 * builds client credentials from the caller's Windows credential and picks how the issuer's server
 * certificate is checked. It then configures an IssuedSecurityTokenProvider with an HTTPS
 * Negotiate binding, opens it, fetches one token and tears it down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;

namespace Dratavo.SecurityTokens
{
  public class AdfsSecurityTokenServiceClient : ISecurityTokenServiceClient
  {
    private readonly Uri _issuerAddress;
    private readonly Uri _targetAddress;
    private X509Certificate2 _enterpriseRootCertificate;

    /// <summary>
    /// No argument is checked here, so null addresses are only reported when IssueToken runs.
    /// </summary>
    public AdfsSecurityTokenServiceClient(
      Uri issuerAddress,
      Uri targetAddress,
      X509Certificate2 enterpriseRoot  )
    {
      _issuerAddress = issuerAddress;
      _targetAddress = targetAddress;
      _enterpriseRootCertificate = enterpriseRoot;
    }

    public X509Certificate2 EnterpriseRootCertificate
    {
      get { return _enterpriseRootCertificate; }
    }

    public Uri IssuerAddress
    {
      get { return _issuerAddress; }
    }

    public Uri TargetAddress
    {
      get { return _targetAddress; }
    }

    public string IssueToken(NetworkCredential userCredential)
    {
      var clientCredentials = new ClientCredentials();
      // The Negotiate HTTPS transport set up below uses this Windows credential to authenticate to
      // the issuer.
      clientCredentials.Windows.ClientCredential = userCredential;

      // If the ADFS server cert is issued by Enterprise Root (which shouldn't be installed in the machine)
      // Then customize CustomCertificateValidator.
      if (EnterpriseRootCertificate != null)
      {
        // Custom mode hands validation to CustomCertificateValidator, which accepts a chain whose
        // root equals the supplied certificate byte for byte.
        clientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
        clientCredentials.ServiceCertificate.Authentication.CustomCertificateValidator =
          new CustomCertificateValidator
          {
            CustomTrusted = new List<X509Certificate2>() {this.EnterpriseRootCertificate},
            ExceptionMessage = "ADFS Server Certificate is not from a trusted issuer"
          };
      }
      else
      {
        clientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.ChainTrust;
      }

      var issuedSecurityTokenProvider = new IssuedSecurityTokenProvider();
      issuedSecurityTokenProvider.SecurityTokenSerializer = new WSSecurityTokenSerializer();
      // Attaching the credentials as an issuer channel behavior applies both the Windows
      // credential and the certificate check to the call to the issuer.
      issuedSecurityTokenProvider.IssuerChannelBehaviors.Add(clientCredentials);

      // The target address is required
      if (this.TargetAddress == null)
      {
        throw new InvalidDataException("Target Address is null");
      }

      issuedSecurityTokenProvider.TargetAddress = new EndpointAddress(this.TargetAddress);

      // The issuer address is required
      if (this.IssuerAddress == null)
      {
        throw new InvalidDataException("Issuer Address is null");
      }

      issuedSecurityTokenProvider.IssuerAddress = new EndpointAddress(this.IssuerAddress);
      issuedSecurityTokenProvider.SecurityAlgorithmSuite = SecurityAlgorithmSuite.Basic256;
      issuedSecurityTokenProvider.MessageSecurityVersion = MessageSecurityVersion.WSSecurity10WSTrustFebruary2005WSSecureConversationFebruary2005WSSecurityPolicy11BasicSecurityProfile10;

      var httpsBindingElement = new HttpsTransportBindingElement();
      httpsBindingElement.AuthenticationScheme = AuthenticationSchemes.Negotiate;
      var customBinding = new CustomBinding(httpsBindingElement);
      issuedSecurityTokenProvider.IssuerBinding = customBinding;

      try
      {
        issuedSecurityTokenProvider.Open();
        // Waits at most 120 seconds for the issuer to answer.
        var generatedToken = issuedSecurityTokenProvider.GetToken(TimeSpan.FromSeconds(120));
        var xmlToken = generatedToken as GenericXmlSecurityToken;
        // Only XML tokens with non-empty content are returned, and any other token type becomes an
        // InvalidDataException naming that type.
        if (xmlToken == null || xmlToken.TokenXml == null || string.IsNullOrEmpty(xmlToken.TokenXml.OuterXml))
        {
          throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Not supported token type: {0}", generatedToken.GetType()));
        }

        var tokenXml = xmlToken.TokenXml.OuterXml;
        issuedSecurityTokenProvider.Close();
        return tokenXml;
      }
      finally
      {
        // Runs on every exit, so the provider is also aborted when Open, GetToken or the type
        // check throws.
        issuedSecurityTokenProvider.Abort();
      }
    }
  }
}
