using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.Entity.Migrations.Model;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
	[GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
	public sealed class Identity : DbMigration, IMigrationMetadata
	{
		public override void Up()
		{
			base.CreateTable("dbo.IdentityServerMetadatas", c => new
			{
				Id = c.Int(nullable: false, identity: true),
				Key = c.String(),
				Value = c.String(),
				TenantId = c.String(),
				UserId = c.String()
			}).PrimaryKey(t => t.Id);
			base.CreateTable("dbo.IdentitySettings", c => new
			{
				Id = c.Int(nullable: false, identity: true),
				IsEnabled = c.Boolean(nullable: false),
				AdConnectionString = c.String(),
				ApplicationUserName = c.String(),
				ApplicationUserPassword = c.String()
			}).PrimaryKey(t => t.Id);
			base.AddColumn("dbo.AspNetUsers", "Source", c => c.String());
		}

		public override void Down()
		{
			base.DropColumn("dbo.AspNetUsers", "Source");
			base.DropTable("dbo.IdentitySettings");
			base.DropTable("dbo.IdentityServerMetadatas");
		}

		string IMigrationMetadata.Id
		{
			get
			{
				return "201908120142243_Identity";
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

		private readonly ResourceManager Resources = new ResourceManager(typeof(Identity));
	}
}
