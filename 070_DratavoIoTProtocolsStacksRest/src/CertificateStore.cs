/*
 * Stores and loads a CertificateInfo through the inherited Write and Read, in a file named by
 * filename plus ".cdat" inside the component's certificate directory.
 */
using System.IO;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.LocalSettings;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class CertificateStore : ObjectPersister
    {
        public CertificateStore(string component, string filename) : base(Path.Combine(Paths.GetCertificateDirectoryPath(component), filename + ".cdat"))
        {
        }

        public void Save(CertificateInfo data) => Write(data);

        public CertificateInfo Load() => Read<CertificateInfo>();
    }
}
