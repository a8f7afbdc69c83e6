/*
 * Maps connect certificates for EF Core, keyed on Id. Six columns get defaults on the database
 * side that fill in values when an insert leaves them out.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ConnectCertificateConfig : IEntityTypeConfiguration<ConnectCertificate>
    {
        public void Configure(EntityTypeBuilder<ConnectCertificate> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.ConnectCertificates");

            // When a property holds its CLR default, EF Core leaves a column that has a SQL
            // default out of the INSERT, so the database value is stored instead.
            builder.Property(e => e.UploadedTimeStamp)
                .HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");

            // This ((0)) default and the ones below store 0 whenever an insert omits the column.
            builder.Property(e => e.IsActive)
                .HasDefaultValueSql("((0))");

            builder.Property(e => e.ExpiryDate)
                .HasDefaultValueSql("NULL");

            builder.Property(e => e.IsDeployed)
                .HasDefaultValueSql("((0))");

            builder.Property(e => e.ReadyToSwitch)
                .HasDefaultValueSql("((0))");

            builder.Property(e => e.CertificateActionFailed)
                .HasDefaultValueSql("((0))");
        }
    }
}
