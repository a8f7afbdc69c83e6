using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Dratavo.InfoExtraction.ModelBuilders;
using Xunit;

namespace Dratavo.InfoExtraction.Tests
{
    public class PeFileInfoTests
    {
        [Fact]
        public void VersionPublisherAndHashesOfASignedPeFile()
        {
            // The runtime's own System.Private.CoreLib.dll is a PE file with an Authenticode signature.
            var path = typeof(object).Assembly.Location;

            var fileInfo = ModelBuilder.CreateFileInfoFromFilePath(path);
            var publisher = ModelBuilder.CreatePublisherInfoFromFilePath(path);
            var hashes = ModelBuilder.CreateHashInfoFromFilePath(path);

            Assert.Equal("DLL File", fileInfo.ApplicationType);
            Assert.StartsWith(typeof(object).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version, fileInfo.Version);
            Assert.Equal("O=Microsoft Corporation, L=Redmond, S=Washington, C=US", publisher.Publisher);
            Assert.Equal("System.Private.CoreLib.dll", publisher.BinaryName);
            Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))), hashes.Sha256Hash);
            Assert.Equal(Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(path))), hashes.Sha1Hash);
        }

        [Fact]
        public void UnsignedPeFileAndFileThatIsNoPeFileHaveNoPublisher()
        {
            var script = Path.GetTempFileName();
            try
            {
                File.WriteAllText(script, "Write-Host 'hello'");

                Assert.Null(ModelBuilder.CreatePublisherInfoFromFilePath(typeof(PeFileInfoTests).Assembly.Location).Publisher);
                Assert.Null(ModelBuilder.CreatePublisherInfoFromFilePath(script).Publisher);
            }
            finally
            {
                File.Delete(script);
            }
        }
    }
}
