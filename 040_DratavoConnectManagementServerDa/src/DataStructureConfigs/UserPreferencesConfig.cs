/*
 * Maps UserPreferences with explicitly named key, index and foreign-key constraint, so the model
 * matches those database object names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class UserPreferencesConfig : IEntityTypeConfiguration<UserPreferences>
    {
        public void Configure(EntityTypeBuilder<UserPreferences> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.UserPreferences");

            builder.HasIndex(e => e.UserId, "IX_UserId");

            // WithMany has no inverse navigation, so one user may own several preference rows, but
            // only UserPreferences can navigate to its User.
            builder.HasOne(d => d.User).WithMany()
                .HasForeignKey(d => d.UserId)
                .HasConstraintName("FK_dbo.UserPreferences_dbo.SecurityUsers_UserId");
        }
    }
}
