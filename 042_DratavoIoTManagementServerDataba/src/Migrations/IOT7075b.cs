namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
  using System;
  using System.CodeDom.Compiler;
  using System.Data.Entity.Migrations;
  using System.Data.Entity.Migrations.Infrastructure;
  using System.Data.SqlClient;
  using System.Resources;
  using log4net;
  using Dratavo.Connect.Common;
  using Dratavo.Connect.ProtocolDefinitions.Models.State;
  using System.IO;
  using System.IO.Compression;
  using Newtonsoft.Json;

  [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
  public sealed class IOT7075b : DbMigration, IMigrationMetadata
  {
    private static readonly ILog Log = LogManager.GetLogger("IOT7075b Migration");

    private readonly ResourceManager Resources = new ResourceManager(typeof(IOT7075b));

    string IMigrationMetadata.Id
    {
      get { return "202003261306369_IOT-7075b"; }
    }

    string IMigrationMetadata.Source
    {
      get { return null; }
    }

    string IMigrationMetadata.Target
    {
      get { return Resources.GetString("Target"); }
    }

    public override void Up()
    {
      var conn = new SqlConnection(Config.ManagementServerConnection);
      conn.Open();

      var subConn = new SqlConnection(Config.ManagementServerConnection);
      subConn.Open();

      var reader = new SqlCommand("select id, stateBytes from Devices", subConn).ExecuteReader();
      while (reader.Read())
      {
        var id = reader["id"].ToString();
        var stateBytes = reader["stateBytes"];
        if (stateBytes != DBNull.Value)
        {

          var state = DeserializeStateDeflate((byte[])stateBytes);
          if (state != null)
          {
            var stateJson = JsonConvert.SerializeObject(new StateLite(state));
            var command = new SqlCommand("update Devices set StateJson=@theJson where id=@id", conn);
            command.Parameters.AddWithValue("@theJson", stateJson);
            command.Parameters.AddWithValue("@id", id);
            try
            {
              command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
              Log.Warn("Failed to migrate device " + id + " due to exception", e);
            }
          }
        }
      }

      reader.Close();
      subConn.Close();
      conn.Close();
    }

    public override void Down()
    {
    }

    private static State DeserializeStateDeflate(byte[] bytes)
    {
      try
      {
        using (var compressed = new MemoryStream(bytes))
        using (var decompressed = new MemoryStream())
        {
          using (var deflateStream = new DeflateStream(compressed, CompressionMode.Decompress))
          {
            deflateStream.CopyTo(decompressed);
          }

          return MessageSerializer<State>.DeserializeFromJson(System.Text.Encoding.UTF8.GetString(decompressed.ToArray()));
        }
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
