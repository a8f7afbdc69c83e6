/*
 * Checks a server certificate by building its chain with extra candidate certificates, accepting
 * an unknown root only when it matches one of them byte for byte. Any failure throws a
 * FaultException carrying ExceptionMessage or the default text.
 */
using System.Collections.Generic;
using System.IdentityModel.Selectors;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

namespace Dratavo.SecurityTokens
{
  public class CustomCertificateValidator : X509CertificateValidator
  {
    public const string DefaultExceptionMessage = "Sever Certificate is not from a trusted issuer";

    public IEnumerable<X509Certificate2> CustomTrusted { get; set; }

    public string ExceptionMessage { get; set; }

    public override void Validate(X509Certificate2 certificate)
    {
      var chain = new X509Chain();

      foreach (var customCertificate in CustomTrusted)
      {
        chain.ChainPolicy.ExtraStore.Add(customCertificate);
      }

      // Lets Build succeed despite an untrusted root, so the code below can decide on that root.
      chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;

      var result = chain.Build(certificate);

      if (result && chain.ChainStatus.Any(s => s.Status == X509ChainStatusFlags.PartialChain))
      {
        result = false;
      }

      if (result && chain.ChainStatus.Any(s => s.Status == X509ChainStatusFlags.UntrustedRoot))
      {
        var root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
        // The last chain element is the root, and an UntrustedRoot status passes only if the
        // root's raw bytes equal a custom certificate.
        result = CustomTrusted.Any(c => c.RawData.SequenceEqual(root.RawData));
      }

      if (!result)
      {
        throw new FaultException(string.IsNullOrEmpty(ExceptionMessage) ? DefaultExceptionMessage : ExceptionMessage);
      }
    }
  }
}
