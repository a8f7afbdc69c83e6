/*
 * Maps the macro counter range entity to the MacroCounterRanges table with CounterId as its
 * primary key. Every other column, with its type and nullability, follows EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class MacrosNumCounterRangeConfig : IEntityTypeConfiguration<MacrosNumCounterRange>
    {
        #region IEntityTypeConfiguration<MacrosNumCounterRange> Members

        public void Configure(EntityTypeBuilder<MacrosNumCounterRange> builder)
        {
            builder.ToTable("MacroCounterRanges");
            builder.HasKey(x => x.CounterId);
        }

        #endregion
    }
}
