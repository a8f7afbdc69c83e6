/*
 * Maps certificate data rows reported for a cluster component's health state. Each row is tied to
 * one ClusterComponentHealthState through ComponentStateId and is reachable from that state as
 * CertificateList. The index on ComponentStateId serves lookups of a state's certificates. Key and
 * constraint names are set explicitly instead of being derived by EF.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class ClusterComponentCertificateDataConfig : IEntityTypeConfiguration<ClusterComponentCertificateData>
{
    public void Configure(EntityTypeBuilder<ClusterComponentCertificateData> builder)
    {
        builder.HasKey(e => e.Id)
            .HasName("PK_dbo.ClusterComponentsHealthCertificatesData");
        builder.HasIndex(e => e.ComponentStateId, "IX_ComponentStateId");

        builder.HasOne(d => d.ComponentState)
            .WithMany(x => x.CertificateList)
            .HasForeignKey(d => d.ComponentStateId)
            .HasConstraintName("FK_dbo.ClusterComponentsHealthCertificatesData_dbo.ClusterComponentsHealthState_ComponentStateId");
    }
}
