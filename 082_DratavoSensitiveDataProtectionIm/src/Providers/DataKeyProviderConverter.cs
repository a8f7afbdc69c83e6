#pragma warning disable CA1716
namespace Dratavo.SensitiveDataProtection.Implementation.Providers;

using System;
using Dratavo.SensitiveDataProtection.Implementation.Providers.Ado;
using Dratavo.SensitiveDataProtection.Model;

/// <summary>
/// Converts between model keys and storage rows. The algorithm is stored as its numeric value, so
/// DataKeyAlgorithm values must stay stable.
/// </summary>
internal static class DataKeyProviderConverter
{
    /// <summary>
    /// Converts self to the model entity.
    /// </summary>
    /// <param name="data">The ado model entity.</param>
    /// <returns>The model entity.</returns>
    public static DataKey ToModel(this DataKeyData data)
    {
        if (data is null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        return new DataKey
        {
            Id = data.DataKeyId,
            KeyData = data.EncryptionKey,
            DataKeyAlgorithm = (DataKeyAlgorithm)data.EncryptionAlgorithmId,
            MasterKeyId = data.MasterKeyId,
            CreationTime = data.CreationTime,
        };
    }

    /// <summary>
    /// Converts self to the ado model entity.
    /// </summary>
    /// <param name="data">The model entity.</param>
    /// <returns>The ado model entity.</returns>
    public static DataKeyData ToProvider(this DataKey data)
    {
        if (data is null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        return new DataKeyData
        {
            DataKeyId = data.Id,
            EncryptionKey = data.KeyData,
            EncryptionAlgorithmId = (short)data.DataKeyAlgorithm,
            MasterKeyId = data.MasterKeyId,
            CreationTime = data.CreationTime,
        };
    }
}
