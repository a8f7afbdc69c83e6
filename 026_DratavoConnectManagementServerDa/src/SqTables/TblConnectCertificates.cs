using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblConnectCertificates : TableBase
    {
        public TblConnectCertificates() : this(Alias.Auto)
        {
        }

        public TblConnectCertificates(Alias alias) : base("dbo", "ConnectCertificates", alias)
        {
            // Identity primary key: the database assigns Id on insert, so callers should not set
            // it.
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            CertificateType = CreateNullableStringColumn("CertificateType");
            FileName = CreateNullableStringColumn("FileName");
            Password = CreateNullableStringColumn("Password");
            // When an insert omits it, this defaults to the smallest DateTimeOffset value, at a
            // zero offset.
            UploadedTimeStamp = CreateDateTimeOffsetColumn("UploadedTimeStamp", ColumnMeta.DefaultValue("0001-01-01T00:00:00.000+00:00"));
            Thumbprint = CreateNullableStringColumn("Thumbprint");
            // IsActive, IsDeployed, ReadyToSwitch and CertificateActionFailed all default to false
            // on the database side.
            IsActive = CreateBooleanColumn("IsActive", ColumnMeta.DefaultValue(false));
            // Nullable with an explicit NULL default, so an omitted ExpiryDate stays unset.
            ExpiryDate = CreateNullableDateTimeOffsetColumn("ExpiryDate", ColumnMeta.DefaultValue(SqQueryBuilder.Null));
            Label = CreateNullableStringColumn("Label");
            Protocol = CreateNullableStringColumn("Protocol");
            Component = CreateNullableStringColumn("Component");
            IsDeployed = CreateBooleanColumn("IsDeployed", ColumnMeta.DefaultValue(false));
            // RootCertificateThumbprint and LinkedRootCertificateThumbprint are plain strings with
            // no foreign key, so the schema ties them to no other row's Thumbprint.
            RootCertificateThumbprint = CreateNullableStringColumn("RootCertificateThumbprint");
            ReadyToSwitch = CreateBooleanColumn("ReadyToSwitch", ColumnMeta.DefaultValue(false));
            ComponentConnectedTo = CreateNullableStringColumn("ComponentConnectedTo");
            CertificateActionFailed = CreateBooleanColumn("CertificateActionFailed", ColumnMeta.DefaultValue(false));
            // A binary column with no size given; it is nullable, so a row may carry no bytes.
            Content = CreateNullableByteArrayColumn("Content");
            ComponentId = CreateNullableStringColumn("ComponentId");
            LinkedRootCertificateThumbprint = CreateNullableStringColumn("LinkedRootCertificateThumbprint");
            // Unlike the other boolean defaults, this one is raw SQL passed through UnsafeValue.
            // It converts 0 to bit and so also defaults to false.
            IsFromTrustStore = CreateBooleanColumn("IsFromTrustStore", ColumnMeta.DefaultValue(SqQueryBuilder.UnsafeValue("(CONVERT([bit],(0)))")));
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn CertificateType { get; }

        public NullableStringTableColumn FileName { get; }

        public NullableStringTableColumn Password { get; }

        public DateTimeOffsetTableColumn UploadedTimeStamp { get; }

        public NullableStringTableColumn Thumbprint { get; }

        public BooleanTableColumn IsActive { get; }

        public NullableDateTimeOffsetTableColumn ExpiryDate { get; }

        public NullableStringTableColumn Label { get; }

        public NullableStringTableColumn Protocol { get; }

        public NullableStringTableColumn Component { get; }

        public BooleanTableColumn IsDeployed { get; }

        public NullableStringTableColumn RootCertificateThumbprint { get; }

        public BooleanTableColumn ReadyToSwitch { get; }

        public NullableStringTableColumn ComponentConnectedTo { get; }

        public BooleanTableColumn CertificateActionFailed { get; }

        public NullableByteArrayTableColumn Content { get; }

        public NullableStringTableColumn ComponentId { get; }

        public NullableStringTableColumn LinkedRootCertificateThumbprint { get; }

        public BooleanTableColumn IsFromTrustStore { get; }
    }
}
