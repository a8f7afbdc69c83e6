namespace Dratavo.HelpDesk.Service.Account.RestApi.Models
{
    using System;
    using System.Security;
    using Dratavo.HelpDesk.Framework.Core.Cryptography;
    using Dratavo.HelpDesk.Service.Account.RestApi.Properties;
    using Dratavo.HelpDesk.Service.Account.Database.Interface;
    using Dratavo.HelpDesk.Service.Contracts.Account;

    /// <summary>
    /// Extension methods for MC connection related conversions.
    /// </summary>
    public static class McConnectionModelExtensions
    {
        /// <summary>
        /// Converts the <see cref="McConnectionsData"/> into an equivalent <see cref="McConnectionModel"/> instance.
        /// </summary>
        /// <param name="mcConnectionData">Mc connection data</param>
        /// <param name="rsaKey">Enterprise connection encryption key.</param>
        /// <returns>Mc connection model.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="mcConnectionData"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="rsaKey"/> is null.</exception>
        /// <exception cref="SecurityException">Could not decrypt the client secret.</exception>
        public static McConnectionModel ToModel(this McConnectionsData mcConnectionData, IRsaKey rsaKey)
        {
            if (mcConnectionData == null)
            {
                throw new ArgumentNullException("mcConnectionData");
            }

            if (rsaKey == null)
            {
                throw new ArgumentNullException("rsaKey");
            }

            // A null stored secret stays null in the model, so a connection without a secret
            // converts without touching the key.
            string clientSecret = null;
            // Decryption runs only for a non-null secret; a secret that fails to decrypt raises
            // rather than yielding a model with a missing secret.
            if (mcConnectionData.ClientSecret != null
                && !rsaKey.TryDecrypt64(mcConnectionData.ClientSecret, out clientSecret))
            {
                // Throwing here keeps a failed decryption distinct from a connection that never
                // had a secret, which would otherwise both appear as null.
                throw new SecurityException(Resources.MCConnectionModel_FailedDecrypt_Error);
            }

            // The data's ClientSecret maps to StoreClientSecret, holding the decrypted text; all
            // other fields are copied across unchanged.
            return new McConnectionModel
                   {
                       Id = mcConnectionData.Id,
                       ConnectionName = mcConnectionData.ConnectionName,
                       AccessUrl = mcConnectionData.AccessUrl,
                       ClientId = mcConnectionData.ClientId,
                       StoreClientSecret = clientSecret,
                       GrantType = mcConnectionData.GrantType,
                       Issuer = mcConnectionData.Issuer,
                       Aliases = mcConnectionData.Aliases
                   };
        }

        /// <summary>
        /// Converts the <see cref="McConnectionModel"/> into an equivalent <see cref="McConnectionsData"/> instance.
        /// </summary>
        /// <param name="mcConnectionModel">Mc connection model</param>
        /// <param name="rsaKey">Enterprise connection encryption key.</param>
        /// <returns>Mc connection data.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="mcConnectionModel"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="rsaKey"/> is null.</exception>
        /// <exception cref="SecurityException">Could not encrypt the client secret.</exception>
        public static McConnectionsData ToData(this McConnectionModel mcConnectionModel, IRsaKey rsaKey)
        {
            if (mcConnectionModel == null)
            {
                throw new ArgumentNullException("mcConnectionModel");
            }

            if (rsaKey == null)
            {
                throw new ArgumentNullException("rsaKey");
            }

            // This mirrors the decryption in ToModel, so data written here can be read back with
            // the same key.
            string clientSecret = null;
            // A null model secret is stored as null instead of being encrypted, so round trips
            // keep the absence of a secret.
            if (mcConnectionModel.StoreClientSecret != null
                && !rsaKey.TryEncrypt64(mcConnectionModel.StoreClientSecret, out clientSecret))
            {
                // A failed encryption raises instead of returning data with a null secret, which
                // would read as a connection without one.
                throw new SecurityException(Resources.MCConnectionModel_FailedEncrypt_Error);
            }

            return new McConnectionsData
                   {
                       Id = mcConnectionModel.Id,
                       ConnectionName = mcConnectionModel.ConnectionName,
                       AccessUrl = mcConnectionModel.AccessUrl,
                       ClientId = mcConnectionModel.ClientId,
                       ClientSecret = clientSecret,
                       GrantType = mcConnectionModel.GrantType,
                       Issuer = mcConnectionModel.Issuer,
                       Aliases = mcConnectionModel.Aliases
                   };
        }
    }
}
