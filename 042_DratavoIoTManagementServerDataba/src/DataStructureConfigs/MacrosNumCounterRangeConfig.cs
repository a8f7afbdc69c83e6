/*
 * Maps MacrosNumCounterRange to the MacroCounterRanges table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class MacrosNumCounterRangeConfig : IEntityTypeConfiguration<MacrosNumCounterRange>
{
    public void Configure(EntityTypeBuilder<MacrosNumCounterRange> builder)
    {
        builder.ToTable("MacroCounterRanges");
        // CounterId is the primary key instead of the Id that convention would look for.
        builder.HasKey(x => x.CounterId);
    }
}
