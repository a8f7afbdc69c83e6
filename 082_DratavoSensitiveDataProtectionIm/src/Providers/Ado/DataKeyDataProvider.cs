namespace Dratavo.SensitiveDataProtection.Implementation.Providers.Ado;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using Dratavo.Data.SqlClient;

[GeneratedCode("DataAccessLayer Generator", "1.0.8061.15525")]
internal sealed class DataKeyDataProvider
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DataKeyDataProvider"/> class.
    /// </summary>
    /// <param name="database">The database instance to use.</param>
    public DataKeyDataProvider(IDatabase database)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
    }
    #region Data access methods

    public void Insert(DataKeyData value)
    {
        if (value is null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        var command = _database.StoredProcedures["dbo.GEN_DataKey_Insert"];

        command.Parameters.Add("EncryptionKey", value.EncryptionKey);
        command.Parameters.Add("EncryptionAlgorithmId", value.EncryptionAlgorithmId);
        command.Parameters.Add("CreationTime", value.CreationTime);
        command.Parameters.Add("MasterKeyId", value.MasterKeyId);
        command.Parameters.Add("DataKeyId", out Ref<int> dataKeyId);

        command.ExecuteNonQuery();

        value.DataKeyId = (int)dataKeyId;
    }

    public ICollection<DataKeyData> GetAll()
    {
        var command = _database.StoredProcedures["dbo.GEN_DataKey_GetAll"];

        return command.ExecuteReader(ReadCollection);
    }

    #endregion
    #region Helper methods

    private static ICollection<DataKeyData> ReadCollection(IDataReader reader)
    {
        var result = new List<DataKeyData>();
        var mapping = GetColumnMapping(reader);
        while (reader.Read())
        {
            result.Add(ParseEntity(reader, mapping));
        }

        return result;
    }

    private static DataKeyData ParseEntity(IDataReader reader, OrdinalColumnMapping mapping)
    {
        return new DataKeyData
        {
            DataKeyId = (int)reader.GetValue(mapping.DataKeyId),
            EncryptionKey = (byte[])reader.GetValue(mapping.EncryptionKey),
            EncryptionAlgorithmId = reader.GetInt16(mapping.EncryptionAlgorithmId),
            CreationTime = (DateTime)reader.GetValue(mapping.CreationTime),
            MasterKeyId = reader.IsDBNull(mapping.MasterKeyId) ? null : (int)reader.GetValue(mapping.MasterKeyId)
        };
    }

    private static OrdinalColumnMapping GetColumnMapping(IDataReader reader)
    {
        return new OrdinalColumnMapping
        {
            DataKeyId = reader.GetOrdinal("DataKeyId"),
            EncryptionKey = reader.GetOrdinal("EncryptionKey"),
            EncryptionAlgorithmId = reader.GetOrdinal("EncryptionAlgorithmId"),
            CreationTime = reader.GetOrdinal("CreationTime"),
            MasterKeyId = reader.GetOrdinal("MasterKeyId"),
        };
    }

    private class OrdinalColumnMapping
    {
        public int DataKeyId;
        public int EncryptionKey;
        public int EncryptionAlgorithmId;
        public int CreationTime;
        public int MasterKeyId;
    }

    #endregion

    private readonly IDatabase _database;
}
