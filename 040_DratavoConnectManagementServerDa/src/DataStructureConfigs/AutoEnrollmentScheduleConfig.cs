/*
 * Maps AutoEnrollmentSchedule for EF Core with a named primary key on Id and database-side
 * defaults of 0 for IsDisabled and HasRun.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class AutoEnrollmentScheduleConfig : IEntityTypeConfiguration<AutoEnrollmentSchedule>
    {
        public void Configure(EntityTypeBuilder<AutoEnrollmentSchedule> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.AutoEnrollmentSchedules");

            // A database default applies only to inserts that leave the column out; when EF Core
            // sends a value, that value is stored instead.
            builder.Property(e => e.IsDisabled)
                .HasDefaultValueSql("((0))");

            builder.Property(e => e.HasRun)
                .HasDefaultValueSql("((0))");
        }
    }
}
