/*
 * Maps dbo.GroupNotes. Each row is a note with a subject, an icon name, body text and an edit
 * time, written by one user and filed under a group number.
 */
using SqExpress;
using System.Data.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblGroupNotes : TableBase
    {
        public TblGroupNotes(): this(Alias.Auto)
        {
        }
        public TblGroupNotes(Alias alias): base("dbo", "GroupNotes", alias)
        {
            this.Id = base.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.Description = base.CreateNullableStringColumn("Description", default, true, false, default);
            // Unlike UserId, GroupId is declared without foreign key metadata, so this table model
            // does not tie it to any other table.
            this.GroupId = base.CreateInt32Column("GroupId");
            this.EditDate = base.CreateDateTimeOffsetColumn("EditDate");
            this.Icon = base.CreateNullableStringColumn("Icon", 100, true, false, default);
            this.Subject = base.CreateNullableStringColumn("Subject", 255, true, false, default);
            this.UserId = base.CreateInt32Column("UserId", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            // UserId is the only column that gets an extra index.
            base.AddIndex(UserId);
        }
        public Int32TableColumn Id { get; }
        public NullableStringTableColumn Description { get; }
        public Int32TableColumn GroupId { get; }
        public DateTimeOffsetTableColumn EditDate { get; }
        public NullableStringTableColumn Icon { get; }
        public NullableStringTableColumn Subject { get; }
        public Int32TableColumn UserId { get; }
    }
}
