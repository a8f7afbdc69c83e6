/*
 * Holds certificate records grouped by component type; the dictionary starts empty rather than
 * null.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using System.Collections.Generic;

namespace Dratavo.Connect.Installer.Common.Services
{
    public class ExistingInstallation
    {
        public Dictionary<ComponentType, List<CertificateInstallerDto>> ComponentCertificates { get; set; }
            = new Dictionary<ComponentType, List<CertificateInstallerDto>>();
    }
}
