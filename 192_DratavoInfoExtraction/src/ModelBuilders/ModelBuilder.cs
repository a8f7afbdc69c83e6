using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Dratavo.InfoExtraction.Data.DratavoTools;
using Dratavo.InfoExtraction.Models;
using FileInfo = Dratavo.InfoExtraction.Models.FileInfo;

namespace Dratavo.InfoExtraction.ModelBuilders
{
    /// <summary>
    /// Reads what AppLocker rules need from a file on disk: name, type and version from its version
    /// resource, the publisher from the certificate of its Authenticode signature, and its hashes.
    /// </summary>
    public static class ModelBuilder
    {
        private const int PeHeaderOffsetPosition = 0x3C;
        private const int SecurityDirectoryIndex = 4;
        private const ushort Pe32Magic = 0x10B;
        private const ushort WinCertTypePkcsSignedData = 0x0002;

        /// <summary>
        /// The subject parts an AppLocker publisher names, in its order.
        /// </summary>
        private static readonly (string Oid, string Label)[] PublisherParts =
        {
            ("2.5.4.10", "O"), ("2.5.4.7", "L"), ("2.5.4.8", "S"), ("2.5.4.6", "C")
        };

        public static FileInfo CreateFileInfoFromFilePath(string filePath)
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(filePath);
            return new FileInfo
            {
                ApplicationName = FirstNonEmpty(versionInfo.ProductName, versionInfo.FileDescription, Path.GetFileNameWithoutExtension(filePath)),
                ApplicationType = Path.GetExtension(filePath).TrimStart('.').ToUpperInvariant() + " File",
                Version = FirstNonEmpty(versionInfo.FileVersion, versionInfo.ProductVersion),
            };
        }

        /// <summary>
        /// Publisher is null for an unsigned file.
        /// </summary>
        public static PublisherInfo CreatePublisherInfoFromFilePath(string filePath)
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(filePath);
            var signer = GetSignerCertificate(filePath);
            return new PublisherInfo
            {
                Publisher = signer == null ? null : FormatPublisher(signer.SubjectName),
                ProductName = versionInfo.ProductName,
                BinaryName = FirstNonEmpty(versionInfo.OriginalFilename, Path.GetFileName(filePath)),
            };
        }

        /// <summary>
        /// SHA-1 and SHA-256 of the file content, upper-case hex.
        /// </summary>
        public static HashInfo CreateHashInfoFromFilePath(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                var sha1 = SHA1.HashData(stream);
                stream.Position = 0;
                var sha256 = SHA256.HashData(stream);
                return new HashInfo
                {
                    Sha1Hash = Convert.ToHexString(sha1),
                    Sha256Hash = Convert.ToHexString(sha256),
                };
            }
        }

        /// <summary>
        /// "O=..., L=..., S=..., C=..." from the subject, the parts that are present.
        /// </summary>
        private static string FormatPublisher(X500DistinguishedName subject)
        {
            var names = subject.EnumerateRelativeDistinguishedNames().Where(rdn => !rdn.HasMultipleElements).ToList();
            var parts = PublisherParts
                .Select(part => (part.Label, Value: names.FirstOrDefault(rdn => rdn.GetSingleElementType().Value == part.Oid)?.GetSingleElementValue()))
                .Where(part => !string.IsNullOrEmpty(part.Value))
                .Select(part => $"{part.Label}={part.Value}");
            return string.Join(", ", parts);
        }

        /// <summary>
        /// The certificate that signed the file: read from the certificate table of a PE file
        /// (any platform), else asked of the Windows signature API (MSI, scripts).
        /// </summary>
        private static X509Certificate2 GetSignerCertificate(string filePath)
        {
            var signature = ReadPeSignature(filePath);
            if (signature != null)
            {
                var signedCms = new SignedCms();
                signedCms.Decode(signature);
                return signedCms.SignerInfos.Count > 0 ? signedCms.SignerInfos[0].Certificate : null;
            }

            return OperatingSystem.IsWindows() ? SipUtils.SipValidateAndGetCertificates(null, filePath)?.FirstOrDefault() : null;
        }

        /// <summary>
        /// The PKCS #7 signature in the security directory (WIN_CERTIFICATE) of a PE file; null when
        /// the file is no PE file or is not signed.
        /// </summary>
        private static byte[] ReadPeSignature(string filePath)
        {
            using (var reader = new BinaryReader(File.OpenRead(filePath)))
            {
                var stream = reader.BaseStream;
                if (stream.Length < PeHeaderOffsetPosition + 4 || reader.ReadUInt16() != 0x5A4D)
                {
                    return null;
                }

                stream.Position = PeHeaderOffsetPosition;
                var peHeader = reader.ReadInt32();
                if (peHeader <= 0 || peHeader + 24 + 2 > stream.Length)
                {
                    return null;
                }

                stream.Position = peHeader;
                if (reader.ReadUInt32() != 0x00004550)
                {
                    return null;
                }

                var optionalHeader = peHeader + 24;
                stream.Position = optionalHeader;
                var dataDirectories = optionalHeader + (reader.ReadUInt16() == Pe32Magic ? 96 : 112);
                stream.Position = dataDirectories + (SecurityDirectoryIndex * 8);
                var certificateTable = reader.ReadUInt32();
                var certificateTableSize = reader.ReadUInt32();
                if (certificateTable == 0 || certificateTableSize < 8 || certificateTable + certificateTableSize > stream.Length)
                {
                    return null;
                }

                stream.Position = certificateTable;
                var length = reader.ReadUInt32();
                reader.ReadUInt16();
                var certificateType = reader.ReadUInt16();
                if (certificateType != WinCertTypePkcsSignedData || length <= 8 || length > certificateTableSize)
                {
                    return null;
                }

                return reader.ReadBytes((int)length - 8);
            }
        }

        private static string FirstNonEmpty(params string[] values)
        {
            return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
        }
    }
}
