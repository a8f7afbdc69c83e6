/*
 * Saves and loads one CertificateInfo as an AES-protected file named after the given filename plus
 * ".cdat" in the certificate directory. All file and encryption work is done by the
 * ObjectPersister base class.
 */
using System.IO;
using Dratavo.IoT.Common.Legacy.Encryption;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.NetStandardCommon.LocalSettings;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.Common.Certificate
{
    public class CertificateStore : ObjectPersister
    {
        public CertificateStore( string filename, ILogWrapper log ) : base( Path.Combine( Paths.GetCertificateDirectoryPath(), filename + ".cdat" ), AESDataProtectorLegacy.Create( "secure CertificateStore", true ), log ) { }

        public void Save( CertificateInfo data )
        {
            Write( data );
        }

        public CertificateInfo Load()
        {
            return Read<CertificateInfo>();
        }
    }
}
