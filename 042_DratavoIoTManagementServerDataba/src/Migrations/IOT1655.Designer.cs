using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.Entity.Migrations.Model;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
	[GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
	public sealed class IOT1655 : DbMigration, IMigrationMetadata
	{
		public override void Up()
		{
			base.AlterColumn("dbo.ReportSchedules", "ScheduleDateAndTime", c => c.DateTimeOffset(nullable: false, precision: 7));
		}

		public override void Down()
		{
			base.AlterColumn("dbo.ReportSchedules", "ScheduleDateAndTime", c => c.DateTime(nullable: false));
		}

		string IMigrationMetadata.Id
		{
			get
			{
				return "201908291543176_IOT-1655";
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

		private readonly ResourceManager Resources = new ResourceManager(typeof(IOT1655));
	}
}
