/*
 * Store of data keys; Add returns the stored key with its assigned id, or null.
 */
namespace Dratavo.SensitiveDataProtection.Implementation.Providers;

using System.Collections.Generic;
using global::Dratavo.SensitiveDataProtection.Model;

internal interface IDataKeyProvider
{
    IEnumerable<DataKey> GetAll();

    DataKey? Add(DataKey key);
}
