namespace Dratavo.SensitiveDataProtection.Model
{
    /// <summary>
    /// Defines the supported symmetric encryption algorithms for data keys (DEKs) or master keys (KEKs).
    /// </summary>
    public enum DataKeyAlgorithm
    {
        /// <summary>
        /// Default value, so an unset algorithm field reads as Unknown.
        /// </summary>
        Unknown = 0,

        Aes256 = 1,

        TripleDes192 = 2,
    }
}
