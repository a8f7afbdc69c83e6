using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.TelnoNex.Persistence.SensitiveData
{
    /// <summary>
    /// Storage form of an encryption data key; the algorithm is kept as a short because that is how
    /// the column is read.
    /// </summary>
    internal sealed class DataKey
    {
#nullable enable

        /// <summary>
        /// Initializes a new instance of the <see cref="DataKey"/> class.
        /// </summary>
        public DataKey(byte[] encryptionKey, short encryptionAlgorithm, DateTime? creationTime, int? masterKeyId)
        {
            // The key bytes are required, while the creation time and master key id may be null.
            EncryptionKey = encryptionKey ?? throw new ArgumentNullException(nameof(encryptionKey));
            EncryptionAlgorithm = encryptionAlgorithm;
            CreationTime = creationTime;
            MasterKeyId = masterKeyId;
        }

#nullable restore

        /// <summary>
        /// Gets the data key.
        /// </summary>
        public byte[] EncryptionKey { get; }

        /// <summary>
        /// Gets the algorithm used to generate the data key.
        /// </summary>
        public short EncryptionAlgorithm { get; }

        /// <summary>
        /// Gets the creation time.
        /// </summary>
        public DateTime? CreationTime { get; }

        /// <summary>
        /// Gets the master key identifier.
        /// </summary>
        public int? MasterKeyId { get; }
    }
}
