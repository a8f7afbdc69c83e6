/*
 * Strips inherited entries from every device type's stored JSON profile. Up reads all DeviceTypes
 * rows through its own application context and rebuilds each non-empty profile with the same Id,
 * keeping only the properties and actions whose IsInherited is false. It then writes back the
 * reduced JSON, or null when nothing is left. All edits are tracked and committed by one
 * SaveChanges after the loop.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Linq;
    using Dratavo.Connect.Common;
    using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT13794 : DbMigration
    {
        public override void Up()
        {
            var dbContextFactory = new DbContextFactory();
            var dbContext = dbContextFactory.CreateNewApplicationDbContext();

            foreach (var deviceType in dbContext.DeviceTypes)
            {
                // Rows with a null or empty profile are left untouched.
                if (!string.IsNullOrEmpty(deviceType.StoredPropertyJsonProfile))
                {
                    var profile = MessageSerializer<ProfileRepresentation>.DeserializeFromJson(deviceType.StoredPropertyJsonProfile);
                    var tempProfile = new ProfileRepresentation
                    {
                        Id = profile.Id
                    };

                    // Only non-inherited entries are copied; for example, properties A (inherited)
                    // and B (own) plus an inherited action C yield a profile holding just B.
                    foreach (var keyValuePair in profile.Properties.Where(x => !x.Value.IsInherited))
                    {
                        tempProfile.Properties.Add(keyValuePair.Key, keyValuePair.Value);
                    }

                    foreach (var keyValuePair in profile.Actions.Where(x => !x.Value.IsInherited))
                    {
                        tempProfile.Actions.Add(keyValuePair.Key, keyValuePair.Value);
                    }

                    // If every entry was inherited, both counts are zero and the column is cleared
                    // to null rather than storing an empty profile.
                    if (tempProfile.Properties.Count > 0 || tempProfile.Actions.Count > 0)
                    {
                        deviceType.StoredPropertyJsonProfile = MessageSerializer<ProfileRepresentation>.SerializeToJson(tempProfile);
                    }
                    else
                    {
                        deviceType.StoredPropertyJsonProfile = null;
                    }
                }
            }

            dbContext.SaveChanges();
        }

        public override void Down()
        {
            // Backward migration is not supported. In case of None Modifiable Properties problem with no fix available, the fix is to restore the database from backup
        }
    }
}
