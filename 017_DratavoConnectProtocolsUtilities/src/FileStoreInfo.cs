/*
 * Carries the file store root certificate. It has a parameterless constructor for JSON
 * deserialization and another that sets the certificate directly.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
   public class FileStoreInfo
   {
      [JsonConstructor]
      public FileStoreInfo() { }

      public FileStoreInfo(FileType fileStoreRootCertificate)
      {
         FileStoreRootCertificate = fileStoreRootCertificate;
      }

      public FileType FileStoreRootCertificate { get; set; }
   }
}
