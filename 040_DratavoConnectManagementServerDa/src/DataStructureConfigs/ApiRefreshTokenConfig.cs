/*
 * Maps ApiRefreshToken for Entity Framework Core: a named primary key, the ApiClient_Id column for
 * the client id, and links from each token to one API client and one user.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    /// <summary>
    /// The client link is stored in column ApiClient_Id (the name the table was created with).
    /// </summary>
    public class ApiRefreshTokenConfig : IEntityTypeConfiguration<ApiRefreshToken>
    {
        public void Configure(EntityTypeBuilder<ApiRefreshToken> builder)
        {
            // Fixes the key constraint's name rather than leaving it to EF's default naming.
            builder.HasKey(e => e.Id).HasName("PK_dbo.ApiRefreshTokens");
            builder.Property(e => e.ApiClientId).HasColumnName("ApiClient_Id");

            // WithMany() without an argument lets one client hold many tokens, with no collection
            // of tokens on the client side.
            builder.HasOne(e => e.ApiClient)
                .WithMany()
                .HasForeignKey(e => e.ApiClientId);

            builder.HasOne(e => e.User)
                .WithMany()
                .HasForeignKey(e => e.UserId);
        }
    }
}
