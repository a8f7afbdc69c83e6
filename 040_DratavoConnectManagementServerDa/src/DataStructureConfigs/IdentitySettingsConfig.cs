/*
 * Maps the IdentitySettings entity to its table for Entity Framework Core, fixing the primary key
 * constraint name, explicit column names, a length limit on Name and database-side defaults; EF
 * Core runs Configure while it builds the model, once this configuration is applied to the model
 * builder.
 */
using System;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs {
    public class IdentitySettingsConfig : IEntityTypeConfiguration<IdentitySettings> {
        public void Configure(EntityTypeBuilder<IdentitySettings> builder) {
            builder
                .HasKey(e => e.Id)
                .HasName("PK_dbo.IdentitySettings");

            // Naming the column explicitly keeps the stored column fixed even if the property is
            // renamed later.
            builder.Property(e => e.IDPSigningCertificateBase64)
                .HasColumnName("IDPSigningCertificateBase64");

            builder.Property(e => e.IDPSigningCertificateFilename)
                .HasColumnName("IDPSigningCertificateFilename");

            builder.Property(e => e.Name)
                .HasMaxLength(150);

            builder.Property(e => e.SSOLoginUrl)
                .HasColumnName("SSOLoginUrl");

            builder.Property(e => e.SSOLogoutUrl)
                .HasColumnName("SSOLogoutUrl");

            // The default is a SQL expression, so the database, not EF, fills the column when an
            // insert leaves it out.
            builder.Property(e => e.Type)
                .IsRequired()
                .HasDefaultValueSql("('')");

            builder.Property(e => e.MigrateTo22Required)
                .HasDefaultValueSql("((0))");

            builder.Property(e => e.AutoCreateGroups)
                .HasDefaultValueSql("((0))");
        }
    }
}
