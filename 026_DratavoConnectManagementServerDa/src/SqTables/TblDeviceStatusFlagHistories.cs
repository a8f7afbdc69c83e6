/*
 * Maps dbo.DeviceStatusFlagHistories, a log under an identity Id where each row stamps a device
 * with an edit time plus optional status, rule, user, comment and compliance values.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceStatusFlagHistories : TableBase
    {
        public TblDeviceStatusFlagHistories() : this(Alias.Auto)
        {
        }

        public TblDeviceStatusFlagHistories(Alias alias) : base("dbo", "DeviceStatusFlagHistories", alias)
        {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            EditDate = CreateDateTimeOffsetColumn(nameof(EditDate));
            Status = CreateNullableInt32Column(nameof(Status));
            DeviceId = CreateInt32Column(nameof(DeviceId));
            RuleId = CreateNullableInt32Column(nameof(RuleId));
            // UserId is the only foreign key here; DeviceId and RuleId are plain integers the
            // database does not check.
            UserId = CreateNullableInt32Column(nameof(UserId), ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            Comment = CreateNullableStringColumn(nameof(Comment), 250, true);
            ComplianceStatus = CreateNullableInt32Column(nameof(ComplianceStatus));
            // The index leads with DeviceId then EditDate, fitting queries for one device's rows
            // filtered or ordered by time.
            AddIndex(DeviceId, EditDate);
            AddIndex(UserId);
        }

        public Int32TableColumn Id { get; }
        public DateTimeOffsetTableColumn EditDate { get; }
        public NullableInt32TableColumn Status { get; }
        public Int32TableColumn DeviceId { get; }
        public NullableInt32TableColumn RuleId { get; }
        public NullableInt32TableColumn UserId { get; }
        public NullableStringTableColumn Comment { get; }
        public NullableInt32TableColumn ComplianceStatus { get; }
    }
}
