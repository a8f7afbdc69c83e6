/*
 * Gives the IOT22664 Entity Framework Core migration an explicit public parameterless constructor.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database.DatabaseSchemaEntities.MessageQueue;
using Dratavo.IoT.ManagementServer.DataStructures.ConfigurationTracking;
using Dratavo.IoT.ManagementServer.DataStructures.DeviceScripts;
using Dratavo.IoT.ManagementServer.WebEntities.Action;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT22664 : Migration
    {
        /// <summary>
        /// The body is empty, so creating this migration runs only the base Migration constructor
        /// and sets no state of its own.
        /// </summary>
        public IOT22664()
        {
        }
    }
}
