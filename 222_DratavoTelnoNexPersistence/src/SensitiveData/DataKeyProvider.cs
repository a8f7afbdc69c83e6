/*
 * Adapts DataKeyCollection to the protection library's IDataKeyProvider: GetAll turns each stored
 * row into the library's DataKey model, and Add stores a model key and returns a new model
 * carrying the database id.
 */
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.SensitiveDataProtection;
using Dratavo.SensitiveDataProtection.Implementation.Providers;
using Dratavo.SensitiveDataProtection.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using ModelDataKey = Dratavo.SensitiveDataProtection.Model.DataKey;

namespace Dratavo.TelnoNex.Persistence.SensitiveData
{
    internal sealed class DataKeyProvider : IDataKeyProvider
    {
        private readonly DataKeyCollection _dataKeyCollection;

        public DataKeyProvider(DataKeyCollection dataKeyCollection)
        {
            _dataKeyCollection = dataKeyCollection;
        }

        public IEnumerable<ModelDataKey> GetAll()
        {
            // Select is deferred, so each row is converted to the model only as the result is
            // enumerated.
            return _dataKeyCollection.All().Select(entity =>
            {
                var entityData = entity.Data;
                return new ModelDataKey()
                {
                    Id = entity.Identifier,
                    MasterKeyId = entityData.MasterKeyId,
                    CreationTime = entityData.CreationTime.GetValueOrDefault(),
                    DataKeyAlgorithm = (DataKeyAlgorithm)entityData.EncryptionAlgorithm,
                    KeyData = entityData.EncryptionKey
                };
            });
        }

        public ModelDataKey Add(ModelDataKey key)
        {
#nullable enable
            // An unset creation time is replaced with the current UTC time; that value is written
            // back to the caller's key and also stored in the row.
            if (key.CreationTime == default)
            {
                key.CreationTime = DateTime.UtcNow;
            }

            // The caller's master key id is stored, and the returned model carries the same value.
            var id = _dataKeyCollection.Create(new DataKey(key.KeyData, (short)key.DataKeyAlgorithm, key.CreationTime, key.MasterKeyId));
#nullable restore
            // The returned model is a new object holding the database id, with the remaining
            // fields copied from the input key.
            return new ModelDataKey
            {
                Id = id,
                CreationTime = key.CreationTime,
                MasterKeyId = key.MasterKeyId,
                DataKeyAlgorithm = key.DataKeyAlgorithm,
                KeyData = key.KeyData
            };
        }
    }
}
