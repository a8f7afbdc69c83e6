/*
 * Bridges the DataKey model and the stored-procedure data layer. GetAll maps every stored row to a
 * model. Add converts a new key, stamps it and inserts it, then returns the stored form with its
 * id.
 */
namespace Dratavo.SensitiveDataProtection.Implementation.Providers;

using System;
using System.Collections.Generic;
using System.Linq;
using global::Dratavo.SensitiveDataProtection.Implementation.Providers.Ado;
using global::Dratavo.SensitiveDataProtection.Model;

internal class DataKeyProvider : IDataKeyProvider
{
    private readonly DataKeyDataProvider _dataKeyDataProvider;

    public DataKeyProvider(DataKeyDataProvider dataKeyDataProvider)
    {
        _dataKeyDataProvider = dataKeyDataProvider ?? throw new ArgumentNullException(nameof(dataKeyDataProvider));
    }

    public IEnumerable<DataKey> GetAll()
    {
        return _dataKeyDataProvider.GetAll().Select(serverData => serverData.ToModel());
    }

    public DataKey? Add(DataKey key)
    {
        var data = key.ToProvider();
        // -1 is a marker value: if Insert leaves it unchanged, no id was assigned and Add returns
        // null.
        data.DataKeyId = -1;
        // CreationTime is set here in UTC; the engine's 30-day expiry compares it against
        // DateTime.UtcNow.
        data.CreationTime = DateTime.UtcNow;
        _dataKeyDataProvider.Insert(data);
        if (data.DataKeyId == -1)
        {
            return null;
        }

        return data.ToModel();
    }
}
