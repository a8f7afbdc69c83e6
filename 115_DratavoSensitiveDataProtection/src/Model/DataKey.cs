namespace Dratavo.SensitiveDataProtection.Model
{
    using System;

    /// <summary>
    /// Represents a data encryption key, including its binary data and metadata.
    /// </summary>
    public class DataKey
    {
        /// <summary>
        /// Gets or sets the unique identifier of the data key.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the master key used to encrypt this data key.
        /// </summary>
        public int? MasterKeyId { get; set; }

        /// <summary>
        /// Gets or sets the encryption algorithm used for this data key.
        /// </summary>
        public DataKeyAlgorithm DataKeyAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the key material (bytes) used for encryption and decryption.
        /// </summary>
        public byte[] KeyData { get; set; }

        /// <summary>
        /// Gets or sets the time when the data key was created.
        /// </summary>
        public DateTime CreationTime { get; set; }
    }
}
