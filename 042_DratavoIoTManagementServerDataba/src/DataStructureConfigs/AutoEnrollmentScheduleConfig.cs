/*
 * Configures the EF Core mapping for AutoEnrollmentSchedule: an Id primary key with a named
 * constraint, plus database-side defaults for its two flag columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class AutoEnrollmentScheduleConfig : IEntityTypeConfiguration<AutoEnrollmentSchedule>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<AutoEnrollmentSchedule> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.AutoEnrollmentSchedules");

            // The ((0)) SQL default makes rows inserted without this flag start at 0. HasRun below
            // gets the same default.
            builder.Property(e => e.IsDisabled).HasDefaultValueSql("((0))");

            builder.Property(e => e.HasRun).HasDefaultValueSql("((0))");
        }

        #endregion
    }
}
