/*
 * Maps certificate rows for EF Core. Each row belongs to one component health state through
 * ComponentStateId, and the key, index and constraint names are fixed rather than generated by EF
 * Core.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ClusterComponentCertificateDataConfig : IEntityTypeConfiguration<ClusterComponentCertificateData>
    {
        public void Configure(EntityTypeBuilder<ClusterComponentCertificateData> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.ClusterComponentsHealthCertificatesData");

            builder.HasIndex(e => e.ComponentStateId, "IX_ComponentStateId");

            // A state's CertificateList and each certificate's ComponentState are two ends of this
            // single relationship, so both navigations read and write the same ComponentStateId
            // column.
            builder.HasOne(d => d.ComponentState)
                .WithMany(p => p.CertificateList)
                .HasForeignKey(d => d.ComponentStateId)
                .HasConstraintName("FK_dbo.ClusterComponentsHealthCertificatesData_dbo.ClusterComponentsHealthState_ComponentStateId");
        }
    }
}
