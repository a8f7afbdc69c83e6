/*
 * Maps the dbo.Licenses table, with one row per stored license. Each row holds the license key,
 * type and status codes, validity dates, device limit and the time of the next check. Only the
 * identity Id is keyed. LicenseId, ActivationId and SFAssetReferenceId are plain columns with no
 * index and no uniqueness rule here.
 */
using System;
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblLicenses : TableBase
    {
        public TblLicenses()
            : this(Alias.Auto)
        {
        }

        public TblLicenses(Alias alias)
            : base(@"dbo", @"Licenses", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // Separate from the identity Id and not generated, so the caller supplies it. Nothing
            // here stops two rows from sharing a value.
            LicenseId = CreateInt32Column("LicenseId");
            Key = CreateNullableStringColumn("Key", 256, true);
            Type = CreateInt32Column("Type");
            Status = CreateInt32Column("Status");
            StartDate = CreateNullableDateTimeOffsetColumn("StartDate");
            EndDate = CreateNullableDateTimeOffsetColumn("EndDate");
            UpdateDate = CreateNullableDateTimeOffsetColumn("UpdateDate");
            Enabled = CreateBooleanColumn("Enabled");
            DeviceLimit = CreateInt32Column("DeviceLimit");
            // Unlike StartDate, EndDate and UpdateDate, NextCheck is not nullable, so every insert
            // needs a value for it.
            NextCheck = CreateDateTimeOffsetColumn("NextCheck");
            // Defaults to 0 when an insert omits it.
            ActivationId = CreateInt32Column("ActivationId", ColumnMeta.DefaultValue(0));
            SFAssetReferenceId = CreateNullableStringColumn("SFAssetReferenceId", 80, true);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn LicenseId { get; }

        public NullableStringTableColumn Key { get; }

        public Int32TableColumn Type { get; }

        public Int32TableColumn Status { get; }

        public NullableDateTimeOffsetTableColumn StartDate { get; }

        public NullableDateTimeOffsetTableColumn EndDate { get; }

        public NullableDateTimeOffsetTableColumn UpdateDate { get; }

        public BooleanTableColumn Enabled { get; }

        public Int32TableColumn DeviceLimit { get; }

        public DateTimeOffsetTableColumn NextCheck { get; }

        public Int32TableColumn ActivationId { get; }

        public NullableStringTableColumn SFAssetReferenceId { get; }
    }
}
