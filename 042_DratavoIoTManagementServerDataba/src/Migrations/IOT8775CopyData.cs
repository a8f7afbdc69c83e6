namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    using log4net;
    using System.Data.SqlClient;

    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT8775CopyData : DbMigration, IMigrationMetadata
    {
        private static readonly ILog Log = LogManager.GetLogger("RuleSuspensionMigration");

        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT8775CopyData));

        public override void Up()
        {
            var query = "select * from RuleSuspensions";
            var updateRule = "update Rules Set IsActive='False' Where Id=@Id";
            var deleteQuery = "delete from RuleSuspensions where Id = @Id";
            var updateConnection = new SqlConnection(Config.ManagementServerConnection);
            updateConnection.Open();
            try
            {
                var selectConnection = new SqlConnection(Config.ManagementServerConnection);
                selectConnection.Open();
                using (var command = new SqlCommand(query, selectConnection))
                {
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var id = int.Parse(reader["id"].ToString());
                        var ruleId = int.Parse(reader["RuleId"].ToString());

                        using (var updateCommand = new SqlCommand(updateRule, updateConnection))
                        {
                            updateCommand.Parameters.AddWithValue("@Id", ruleId);
                            updateCommand.ExecuteNonQuery();
                        }

                        using (var deleteCommand = new SqlCommand(deleteQuery, updateConnection))
                        {
                            deleteCommand.Parameters.AddWithValue("@Id", id);
                            deleteCommand.ExecuteNonQuery();
                        }
                    }

                    reader.Close();
                }

                selectConnection.Close();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to perform migration of RuleSuspension to Rule table's isActive", ex);
                throw;
            }
            finally
            {
                updateConnection.Close();
            }
        }
        
        public override void Down()
        {
        }

        string IMigrationMetadata.Id
        {
            get { return "202009171755582_IOT-8775-CopyData"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
