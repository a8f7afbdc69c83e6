using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Streams binary column values of the rows whose id column is one of the given ids, straight
/// from the database reader. Each stream is valid only until the next item is requested. The
/// table and column names come from code, never from user input; the ids are passed as
/// parameters.
/// </summary>
public sealed class DbStreamedFilesContainer : IStreamedFilesContainer<string>
{
    private readonly SqlConnection connection;
    private readonly string[] ids;
    private readonly string tableName;
    private readonly string idColumnName;
    private readonly string contentColumnName;
    private SqlCommand? command;
    private SqlDataReader? reader;
    private bool openedConnection;

    public DbStreamedFilesContainer(SqlConnection connection, string[] ids, string tableName, string idColumnName, string contentColumnName)
    {
        this.connection = connection;
        this.ids = ids ?? Array.Empty<string>();
        this.tableName = tableName;
        this.idColumnName = idColumnName;
        this.contentColumnName = contentColumnName;
    }

    public IEnumerable<(string fileName, Stream fileContents)> GetContent()
    {
        var distinctIds = ids.Distinct().ToArray();
        if (distinctIds.Length == 0)
            yield break;

        if (connection.State != ConnectionState.Open)
        {
            connection.Open();
            openedConnection = true;
        }

        command = connection.CreateCommand();
        var parameterNames = distinctIds.Select((id, i) =>
        {
            command.Parameters.AddWithValue($"@id{i}", id);
            return $"@id{i}";
        }).ToList();
        command.CommandText = $"SELECT [{idColumnName}], [{contentColumnName}] FROM [{tableName}] WHERE [{idColumnName}] IN ({string.Join(", ", parameterNames)})";
        reader = command.ExecuteReader(CommandBehavior.SequentialAccess);
        while (reader.Read())
        {
            var id = reader.GetString(0);
            yield return (id, reader.GetStream(1));
        }
    }

    public void Dispose()
    {
        reader?.Dispose();
        command?.Dispose();
        if (openedConnection)
            connection.Close();
    }
}
