/*
 * Moves action results out of RuleHistories into ActionResultHistories. It reads every rule
 * history row oldest first and remembers the latest action message row for each rule. Each later
 * action result is copied as a Failed record pointing at that message row, then deleted from
 * RuleHistories. The migration Id sorts between IOT8099AddTable and IOT8099DeleteColumns, so the
 * target table exists and the Type and DeviceNamesString columns are still present when it runs.
 * Work goes straight to SQL Server over ADO.NET rather than through Sql(), and Down undoes none of
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using log4net;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT8099CopyData : DbMigration
    {
        /// <summary>
        /// Used only to report a failed copy before the exception is rethrown.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger("ActionResultsHistoryMigration");

        public override void Up()
        {
            // Ascending timestamp order matters, because the dictionary below only links a result
            // to an action message read before it.
            var selectString = "select * from RuleHistories order by Timestamp asc";
            var deleteString = "delete from RuleHistories where Id = @Id";
            // With no column list, values bind by position to TimeStamp, ActionName,
            // DeviceNamesString, ActionResultType and RuleHistoryId as created in IOT8099AddTable,
            // and the server fills the identity Id.
            var insertIntoRuleActionHistory =
                "insert into ActionResultHistories Values (@timeStamp, @actionName, @deviceNamesString, @actionResultType, @ruleHistoryId)";

            // Maps RuleId to the Id of the newest ActionMessage row seen so far for that rule.
            // Example: for rule 5, the rows message 10, result 12, message 14, result 15 link 12
            // to 10 and 15 to 14.
            var ruleIdWithActionMessage = new Dictionary<int, int>();

            using (var conn = new SqlConnection(Config.ManagementServerConnection))
            {
                conn.Open();
                try
                {
                    // Reading needs its own connection because a SqlConnection with an open data
                    // reader can't run other commands unless multiple active result sets are
                    // enabled, so inserts and deletes go through conn.
                    var conn1 = new SqlConnection(Config.ManagementServerConnection);
                    conn1.Open();

                    using (var cmd = new SqlCommand(selectString, conn1))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read()) //read all rule history records one by one
                        {
                            var id = int.Parse(reader["id"].ToString()); //each rule history records ID
                            var ruleId = int.Parse(reader["RuleId"]
                                .ToString()); //each rule history records RuleId in the rulehistories table 
                            var timeStamp =
                                (DateTimeOffset)reader["Timestamp"]; //each rule history records timestamp 
                            var type = reader["type"].ToString(); //type is action message or actionResult
                            var actionMessage = reader["actionMessage"].ToString();
                            var devicesNamesString = reader["deviceNamesString"].ToString();

                            //if the rule history record is actionMessage type, put Id in the CorrespondingAction
                            RuleHistoryType ruleHistoryType;
                            // Rows whose type doesn't parse as RuleHistoryType, or that are
                            // neither of the two handled values, are left untouched.
                            if (Enum.TryParse(type, out ruleHistoryType))
                            {
                                if (ruleHistoryType == RuleHistoryType
                                    .ActionMessage) //if rule history record is action message type 
                                {
                                    if (ruleIdWithActionMessage.ContainsKey(ruleId))
                                    {
                                        ruleIdWithActionMessage[ruleId] =
                                            id; //in case there are many actions that failed and match the rule with the same ruleId, just keep updating with a new id we found here
                                    }
                                    else
                                    {
                                        ruleIdWithActionMessage.Add(ruleId,
                                            id); //if keeping track of the ruleId hasn't started yet, add with the given Id
                                    }
                                }

                                if (ruleHistoryType ==
                                    RuleHistoryType.ActionResult) //if rule history record is action results type
                                {
                                    int ruleHistoryId;
                                    // A result with no earlier action message for its rule is not
                                    // copied, but it is still deleted below.
                                    if (ruleIdWithActionMessage.TryGetValue(ruleId, out ruleHistoryId))
                                    {
                                        using (var cmdInsertAction = new SqlCommand(insertIntoRuleActionHistory, conn))
                                        {
                                            cmdInsertAction.Parameters.AddWithValue("@timeStamp", timeStamp);
                                            cmdInsertAction.Parameters.AddWithValue("@actionName", actionMessage);
                                            cmdInsertAction.Parameters.AddWithValue("@deviceNamesString",
                                                devicesNamesString);
                                            // Every copied result is recorded as Failed, whatever
                                            // the old row held.
                                            cmdInsertAction.Parameters.AddWithValue("@actionResultType",
                                                ActionResultType.Failed);
                                            cmdInsertAction.Parameters.AddWithValue("@ruleHistoryId", ruleHistoryId);
                                            cmdInsertAction.ExecuteNonQuery();
                                        }
                                    }

                                    using (var cmdDelete = new SqlCommand(deleteString, conn))
                                    {
                                        cmdDelete.Parameters.AddWithValue("@Id", id);
                                        cmdDelete.ExecuteNonQuery();
                                    }
                                }
                            }
                        }

                        reader.Close();
                    }

                    conn1.Close();
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to perform migration of action results from rule history to action result history.", ex);
                    // Rethrowing keeps the original stack so the migration fails, and rows already
                    // inserted or deleted are not rolled back by this code.
                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public override void Down()
        {
            
        }
    }
}
