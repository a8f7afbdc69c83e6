/*
 * Entity row for a stored certificate, holding its raw bytes in Content and its password, along
 * with thumbprint, expiry date and active flag as metadata.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dratavo.Connect.FileStoreService.DataAccess.Models
{
    /// <summary>
    /// Represents connect certificate
    /// </summary>
    public class ConnectCertificate
    {
        /// <summary>
        /// The database assigns Id on insert, so a new instance keeps Id 0 until SaveChanges runs.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string CertificateType { get; set; }
        public string FileName { get; set; }
        public string Password { get; set; }
        public DateTimeOffset UploadedTimeStamp { get; set; }
        public bool IsActive { get; set; }
        public DateTimeOffset ExpiryDate { get; set; }
        public string Thumbprint { get; set; }
        public string Label { get; set; }
        public string Protocol { get; set; }
        public string RootCertificateThumbprint { get; set; }
        public byte[] Content { get; set; }
    }
}
