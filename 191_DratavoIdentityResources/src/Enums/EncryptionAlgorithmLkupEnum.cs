namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Lk type: EncryptionAlgorithmLkup
    /// </summary>
    public enum EncryptionAlgorithmLkupEnum
    {
        /// <summary>
        /// Advanced Encryption Standard (AES) 256 Cipher Block Chaining (CBC)
        /// </summary>
        AES256CBC = 1,
        /// <summary>
        /// Advanced Encryption Standard (AES) 192 Cipher Block Chaining (CBC)
        /// </summary>
        AES192CBC = 2,
        /// <summary>
        /// Advanced Encryption Standard (AES) 128 Cipher Block Chaining (CBC)
        /// </summary>
        AES128CBC = 3,
        /// <summary>
        /// Triple Data Encryption Standard (DES) Cipher Block Chaining (CBC)
        /// </summary>
        TRIPLEDESCBC = 4
    }
}
