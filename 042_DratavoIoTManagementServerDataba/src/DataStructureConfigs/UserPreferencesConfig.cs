/*
 * Maps user preferences to their security user. It adds a named primary key, a non-unique index
 * IX_UserId and a named foreign key, and leaves the delete behavior to the EF Core convention for
 * this relationship.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class UserPreferencesConfig : IEntityTypeConfiguration<UserPreferences>
{
    public void Configure(EntityTypeBuilder<UserPreferences> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.UserPreferences");

        builder.HasIndex(e => e.UserId, "IX_UserId");

        builder.HasOne(d => d.User)
            .WithMany()
            .HasForeignKey(d => d.UserId)
            .HasConstraintName("FK_dbo.UserPreferences_dbo.SecurityUsers_UserId");
    }
}
