/*
 * Schema migration that rewrites two JSON settings rows in ApplicationConfigs through raw SQL: the
 * row keyed actionScheduler and the row keyed resourceMonitor. Each UPDATE replaces the whole
 * Value string rather than merging fields, so any settings held in those rows before are lost.
 * Passing false runs each statement inside the migration's transaction, and Down makes no changes,
 * so rolling back keeps the new values.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System.ComponentModel.DataAnnotations;
using Dratavo.Connect.ManagementServer.DataStructures;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250224195523_IOT-23144-action-scheduler-config")]
    public partial class IOT23144actionschedulerconfig : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Update new actionscheduler item queueTimeoutMin to 1 day 
            migrationBuilder.Sql("UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = \'{\"queueTimeoutMin\":1440,\"workersCountMultiplierPerCore\":2,\"queues\":[{\"queueId\":\"CommonActionsQueue\",\"detachMinUnitsAmount\":2500},{\"queueId\":\"FsRelatedActionsQueue\",\"detachMinUnitsAmount\":50},{\"queueId\":\"LimitedConnectivityDevicesActionsQueue\",\"detachMinUnitsAmount\":2500}]}\'\r\nWHERE  [key] = \'actionScheduler\'", false);
            
            // Sets six resource descriptions, each with a typeId and threshold, and only
            // DbRelatedWorkers also gets softMaintenancePenalty 1. If no row has key
            // resourceMonitor, the UPDATE matches nothing and no row is inserted.
            migrationBuilder.Sql("UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = \'{\"resourceDescriptions\":[{\"typeId\":\"GeneralWorkload\",\"threshold\":5000},{\"typeId\":\"FsRelatedActiveTransactions\",\"threshold\":100},{\"typeId\":\"LimitedConnectivityDevicesActiveTransactions\",\"threshold\":10000000},{\"typeId\":\"DbRelatedOperations\",\"threshold\":5000},{\"typeId\":\"DbRelatedWorkers\",\"threshold\":3,\"softMaintenancePenalty\":1},{\"typeId\":\"ActionSchedulerQueueLength\",\"threshold\":500000}]}\'\r\nWHERE  [key] = \'resourceMonitor\'", false);  
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // purposefully left empty as we still want power-users who would didn't follow the release process to update this config
        }
    }
}
