using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.Common.RegularExpressions;

// ReSharper disable once CheckNamespace
namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
	/// <summary>
	/// Data migration that rewrites stored JSON through its own context instead of schema
	/// operations, so Down cannot restore the removed "$id" entries and is left empty.
	/// </summary>
	[DbContext(typeof(ApplicationDbContext))] 
	[Migration("20231218185115_IOT-18994")]
	public partial class IOT18994 : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			var dbContextFactory = new DbContextFactory();
			var dbContext = dbContextFactory.Create();
			// Regex pattern to match "$id" and its content
			// Breakdown:
			//·"\\\"	·· ·· ·· ·· ·· ·· ·· =	Matches,\"  (`\` needs to be escaped => `\\`, `"` needs escaping => `\\\"`)
			//\$id\"· ·· ·· ·· ·· ·· ·· ·· =	Matches,$id\"  (`$` is a special character and it needs escaping)
			//(((.·*?)\\\"){2}), ·· ·· ·· ·= 	Matches 2 things:> 1. Any character (except for newlines) — `(.·*?)` , 2. \"    — `(.·*?)\\\"` , repeating this group 2 times — `{2}`,  and optionally ending with a comma — `,?`
			var regexForAllIdProperty = new Regex("(\\\"\\$id\\\"(((.*?)\\\"){2}),?)", RegexOptions.IgnorePatternWhitespace, RegexMatchTimeout.Default);
			foreach (var dt in dbContext.DeviceTypes)
			{
				// Null or empty profiles have nothing to match and are left untouched.
				if (string.IsNullOrEmpty(dt.StoredPropertyJsonProfile))
				{
					continue;
				}
				
				// Each match takes the "$id" key, the next two quoted segments and an optional
				// trailing comma, so a following property stays well-formed.
				var resultWithoutIdProperty = regexForAllIdProperty.Replace(dt.StoredPropertyJsonProfile, string.Empty);
				dt.StoredPropertyJsonProfile = resultWithoutIdProperty;
			}
			// One save after the loop writes every changed device type together.
			dbContext.SaveChanges();
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
		}
	}
}
