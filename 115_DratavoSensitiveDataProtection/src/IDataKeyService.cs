namespace Dratavo.SensitiveDataProtection
{
    using Dratavo.SensitiveDataProtection.Model;

    /// <summary>
    /// Provides access to data encryption keys (DEKs) used for encrypting
    /// and decrypting sensitive data.
    /// </summary>
    public interface IDataKeyService
    {
        /// <summary>
        /// Gets the currently active data key.
        /// </summary>
        DataKey GetKey();

        /// <summary>
        /// Gets the data key with the specified ID.
        /// </summary>
        /// <param name="id">The unique identifier of the data key.</param>
        DataKey GetKey(int id);
    }
}
