/*
 * Maps Branding to the Branding table as a keyless entity, with required logo and login-text
 * flags, a varbinary(max) logo column and length limits on the text columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class BrandingConfig : IEntityTypeConfiguration<Branding>
    {
        public void Configure(EntityTypeBuilder<Branding> builder)
        {
            builder.ToTable("Branding");

            // Without a key, EF Core can read these rows but cannot track them or save changes to
            // them through SaveChanges.
            builder.HasNoKey();

            builder.Property(e => e.IsLogoEnabled).IsRequired();

            builder.Property(e => e.LogoImage).HasColumnType("varbinary(max)");

            builder.Property(e => e.LogoImageType).HasMaxLength(32);

            builder.Property(e => e.IsLoginTextEnabled).IsRequired();

            builder.Property(e => e.LoginText).HasMaxLength(4000);
        }
    }
}
