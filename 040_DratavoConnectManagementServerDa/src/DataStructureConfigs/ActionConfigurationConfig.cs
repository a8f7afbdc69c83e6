using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    /// <summary>
    /// Table ActionConfiguration; CreatedBy and LastModifiedBy are the users behind the two navigations.
    /// </summary>
    public class ActionConfigurationConfig : IEntityTypeConfiguration<ActionConfiguration>
    {
        public void Configure(EntityTypeBuilder<ActionConfiguration> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.ActionConfiguration");
            builder.Property(e => e.Name).IsRequired();
            builder.Property(e => e.ActionConfigurationInputs).IsRequired();
            // Inserts that leave NumberOfActions unset get a database default of 0.
            builder.Property(e => e.NumberOfActions).HasDefaultValue(0);

            // With NoAction on both user links, the database refuses to delete a user who is still
            // named as creator or last modifier.
            builder.HasOne(e => e.CreatedByUser)
                .WithMany()
                .HasForeignKey(e => e.CreatedBy)
                .OnDelete(DeleteBehavior.NoAction);

            builder.HasOne(e => e.LastModifiedByUser)
                .WithMany()
                .HasForeignKey(e => e.LastModifiedBy)
                .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
