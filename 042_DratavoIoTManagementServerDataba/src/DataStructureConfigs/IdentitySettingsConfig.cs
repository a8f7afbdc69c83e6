/*
 * Maps IdentitySettings with a named primary key, fixed column names for the certificate and
 * single sign-on URL properties, a 150-character Name, and database-side defaults for three
 * columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class IdentitySettingsConfig : IEntityTypeConfiguration<IdentitySettings>
    {
        public void Configure(EntityTypeBuilder<IdentitySettings> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.IdentitySettings");

            // Calling HasColumnName with the property's own name keeps the column name fixed even
            // if the property is later renamed.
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

            // With a SQL default, EF Core leaves the column out of an INSERT when the property
            // holds its CLR default, and the database expression fills it in; IsRequired makes the
            // column NOT NULL.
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
