using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.Entity.Migrations.Model;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
	[GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
	public sealed class IOT5694 : DbMigration, IMigrationMetadata
	{
		public override void Up()
		{
			base.DropForeignKey("dbo.SavedReportQueryDevices", "DeviceId", "dbo.Devices");
			base.DropIndex("dbo.SavedReportQueryDevices", new string[]
			{
				"DeviceId"
			});
			base.AddColumn("dbo.SavedReportQueryDevices", "DeviceIds", c => c.String());
			base.AddColumn("dbo.SavedReportQueryDevices", "DeviceTypeIds", c => c.String());
			base.DropColumn("dbo.SavedReportQueryDevices", "DeviceId");
			base.DropColumn("dbo.SavedReportQueryDevices", "DeviceTypeId");
		}

		public override void Down()
		{
			base.AddColumn("dbo.SavedReportQueryDevices", "DeviceTypeId", c => c.Int());
			base.AddColumn("dbo.SavedReportQueryDevices", "DeviceId", c => c.Int(nullable: false));
			base.DropColumn("dbo.SavedReportQueryDevices", "DeviceTypeIds");
			base.DropColumn("dbo.SavedReportQueryDevices", "DeviceIds");
			base.CreateIndex("dbo.SavedReportQueryDevices", "DeviceId");
			base.AddForeignKey("dbo.SavedReportQueryDevices", "DeviceId", "dbo.Devices", "Id", true, null);
		}

		string IMigrationMetadata.Id
		{
			get
			{
				return "201908211944343_IOT-5694";
			}
		}

		string IMigrationMetadata.Source
		{
			get
			{
				return null;
			}
		}

		string IMigrationMetadata.Target
		{
			get
			{
				return Resources.GetString("Target");
			}
		}

		private readonly ResourceManager Resources = new ResourceManager(typeof(IOT5694));
	}
}
