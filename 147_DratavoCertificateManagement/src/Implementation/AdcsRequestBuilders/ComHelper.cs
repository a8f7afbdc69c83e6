using System;
using Dratavo.Cryptography;

namespace Dratavo.CertificateManagement.Implementation.AdcsRequestBuilders;

/// <summary>
/// Late-bound CertEnroll objects by CLSID string; null where the class is not registered (outside Windows).
/// </summary>
internal static class ComHelper
{
    public static dynamic CreateComObject(string clsid) => ComObjectFactory.CreateComObject(new Guid(clsid));
}

/// <summary>
/// CertEnroll X509RequestInheritOptions flags passed to IX509Enrollment.InitializeFromCertificate.
/// </summary>
[Flags]
internal enum X509RequestInheritOptionFlags
{
    InheritDefault = 0x0,
    InheritNewDefaultKey = 0x1,
    InheritNewSimilarKey = 0x2,
    InheritPrivateKey = 0x3,
    InheritPublicKey = 0x4,
    InheritNone = 0x10,
    InheritRenewalCertificateFlag = 0x20,
    InheritTemplateFlag = 0x40,
    InheritSubjectFlag = 0x80,
    InheritExtensionsFlag = 0x100,
    InheritSubjectAltNameFlag = 0x200,
    InheritValidityPeriodFlag = 0x400
}
