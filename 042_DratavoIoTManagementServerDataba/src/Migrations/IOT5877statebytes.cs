/*
 * Adds a varbinary StateBytes column to Devices and fills it with a Deflate-compressed UTF-8 copy
 * of each row's text state. Up uses raw ADO.NET on two connections: one streams id and state
 * through a reader while the other issues one update per row, so the writes do not go through the
 * connection held by the open reader. Down only drops the new column.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.Entity.Migrations;
    using System.Data.SqlClient;
    using System.IO;
    using System.IO.Compression;
    using System.Text;
    using log4net;

    public partial class IOT5877statebytes : DbMigration
    {
        /// <summary>
        /// Named logger for failures during the compression and update steps.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("StateBytesMigration");


        public override void Up()
        {
            var conn = new SqlConnection(Config.ManagementServerConnection);
            conn.Open();
            // Add StateBytes column.
            using (var createColComm = new SqlCommand("if COL_LENGTH('Devices', 'StateBytes') is null alter table [Devices] add [StateBytes] varbinary(max)")
            {
                Connection = conn,
            })
            {
                // The COL_LENGTH guard makes this a no-op when StateBytes already exists, so
                // rerunning Up does not fail here.
                createColComm.ExecuteNonQuery();
            }

            // Read the state as text, compress it, and store into the bytes column.
            var readConn = new SqlConnection(Config.ManagementServerConnection);
            
            readConn.Open();
            var readComm = new SqlCommand("select id, state from Devices", readConn);
            var reader = readComm.ExecuteReader();

            while (reader.Read())
            {
                var id = reader["id"].ToString();
                var textState = reader["state"].ToString();

                // Blank or NULL states get no compressed copy and keep StateBytes as NULL.
                if (string.IsNullOrWhiteSpace(textState))
                {
                    continue;
                }

                // For example, a state like {"a":1} becomes its UTF-8 bytes compressed as raw
                // Deflate, without zlib or gzip headers.
                var stateBytes = SerializeStateDeflate(textState);
                var updateComm = new SqlCommand("update Devices set StateBytes = Convert(varbinary(max), @compressed) where id=@id", conn);
                updateComm.Parameters.AddWithValue("@compressed", stateBytes);
                updateComm.Parameters.AddWithValue("@id", id);
                try
                {
                    updateComm.ExecuteNonQuery();
                }                
                catch(Exception e)
                {
                    Log.Error("Failed to update StateBytes in Devices table.", e);
                    // Rethrowing stops the loop, so rows after the failing one are left
                    // unconverted.
                    throw;
                }
            }

            reader.Close();
            readConn.Close();
            conn.Close();
        }
        
        public override void Down()
        {
            DropColumn("dbo.Devices", "StateBytes");
        }

        private static byte[] SerializeStateDeflate(string json)
        {
            try
            {
                using (var inStream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                using (var outStream = new MemoryStream())
                {
                    // The deflate stream must be disposed before ToArray so its final compressed
                    // block is flushed into outStream.
                    using (var deflate = new DeflateStream(outStream, CompressionMode.Compress))
                    {
                        inStream.CopyTo(deflate);
                    }

                    return outStream.ToArray();
                }
            }
            catch (Exception e)
            {
                // Really bad exception and something is horribly wrong in deflate.
                Log.Error("Failed to compress textstate into state bytes.", e);
                return null;
            }
        }
    }
}
