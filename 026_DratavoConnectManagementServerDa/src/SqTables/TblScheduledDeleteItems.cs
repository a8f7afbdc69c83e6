/*
 * Describes dbo.ScheduledDeleteItems, which attaches a deletion date to a certificate.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.ScheduledDeleteItems.</summary>
public class TblScheduledDeleteItems : TableBase
{
    public TblScheduledDeleteItems() : this(Alias.Auto) { }

    public TblScheduledDeleteItems(Alias alias) : base("dbo", "ScheduledDeleteItems", alias)
    {
        this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
        this.DeletionDate = this.CreateDateTimeOffsetColumn("DeletionDate");
        this.CertificateId = this.CreateInt32Column("CertificateId", ColumnMeta.ForeignKey<TblCertificates>(t => t.Id));
        // The unique index on CertificateId means a certificate can have at most one scheduled
        // deletion row. Inserting a second row for the same certificate fails.
        this.AddUniqueIndex(this.CertificateId);
    }

    public Int32TableColumn Id { get; }
    public DateTimeOffsetTableColumn DeletionDate { get; }
    public Int32TableColumn CertificateId { get; }
}
