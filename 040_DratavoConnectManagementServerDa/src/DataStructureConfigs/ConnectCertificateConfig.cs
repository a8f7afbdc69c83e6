/*
 * Gives the ConnectCertificate entity its primary key name and its database defaults. When an
 * insert leaves these columns out, the state flags start at 0, the expiry date at NULL and the
 * upload time at the earliest datetimeoffset value.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

/// <summary>
/// Configuration for the Connect certificate entity.
/// </summary>
public class ConnectCertificateConfig : IEntityTypeConfiguration<ConnectCertificate>
{
    /// <summary>
    /// Configures the Connect certificate entity.
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<ConnectCertificate> builder)
    {
        builder.HasKey(e => e.Id)
            .HasName("PK_dbo.ConnectCertificates");

        // If the upload time is omitted, it reads back as year 1 at UTC offset zero rather than as
        // a real time.
        builder.Property(e => e.UploadedTimeStamp)
            .HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");

        builder.Property(e => e.IsActive)
            .HasDefaultValueSql("((0))");

        // An explicit NULL default leaves the column empty when an insert omits it.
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
