namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
  using System;
  using System.CodeDom.Compiler;
  using System.Data.Entity.Migrations;
  using System.Data.Entity.Migrations.Infrastructure;
  using System.Data.SqlClient;
  using System.Resources;

  [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
  public sealed class IOT7295 : DbMigration, IMigrationMetadata
  {
    private readonly ResourceManager Resources = new ResourceManager(typeof(IOT7295));

    string IMigrationMetadata.Id
    {
      get { return "202004151855001_IOT-7295"; }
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
      string queryString = "Update ConnectCertificates set Label = CASE  When FileName IN (SELECT FileName FROM ConnectCertificates Where  CertificateType = @root GROUP BY fileName HAVING COUNT(fileName) > 1) THEN   CONCAT(Id,' ',FileName) ELSE FileName END where certificateType = @root";

      using (SqlConnection connection = new SqlConnection(Config.ManagementServerConnection))
      {
        connection.Open();
        try
        {
          using (var cmd = new SqlCommand(queryString, connection))
          {
            cmd.Parameters.AddWithValue("@root", "root");
            cmd.ExecuteNonQuery();
          }
        }
        catch (Exception)
        {
          throw;
        }
        finally
        {
          connection.Close();
        }
      }
    }
    
    public override void Down()
    {
    }
  }
}
