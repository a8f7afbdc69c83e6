/*
 * Maps CertificateHistoryDbView onto the DeviceCertificatesView database view for queries; EF Core
 * migrations do not create views, so the view must already exist in the database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class CertificateHistoryDbViewConfig : IEntityTypeConfiguration<CertificateHistoryDbView>
    {
        public void Configure(EntityTypeBuilder<CertificateHistoryDbView> builder)
        {
            builder.ToView("DeviceCertificatesView");
        }
    }
}
