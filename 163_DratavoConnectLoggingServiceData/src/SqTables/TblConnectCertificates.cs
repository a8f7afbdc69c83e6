/*
 * Describes the dbo.ConnectCertificates table for SqExpress query building. The constructor
 * registers each column with its type and nullability on TableBase, and the read-only properties
 * expose those column objects for use in select, insert and filter expressions. The parameterless
 * constructor chains to the aliased one with Alias.Auto.
 */
using SqExpress;

namespace Dratavo.Connect.LoggingService.Database.Ado.SqTables
{	public class TblConnectCertificates : TableBase
	{
		public TblConnectCertificates() 
			:this(Alias.Auto)
		{
		}

		public TblConnectCertificates(Alias alias) 
			:base(@"dbo", @"ConnectCertificates", alias)
		{
			// Id is both primary key and identity, so inserts leave its value to the database.
			Id = CreateInt32Column(@"Id", ColumnMeta.PrimaryKey().Identity());
			CertificateType = CreateNullableStringColumn(@"CertificateType", null, true);
			FileName = CreateNullableStringColumn(@"FileName", null, true);
			Password = CreateNullableStringColumn(@"Password", null, true);
			UploadedTimeStamp = CreateDateTimeOffsetColumn(@"UploadedTimeStamp");
			IsActive = CreateBooleanColumn(@"IsActive");
			ExpiryDate = CreateDateTimeOffsetColumn(@"ExpiryDate");
			Thumbprint = CreateNullableStringColumn(@"Thumbprint", null, true);
			Label = CreateNullableStringColumn(@"Label", null, true);
			Protocol = CreateNullableStringColumn(@"Protocol", null, true);
			RootCertificateThumbprint = CreateNullableStringColumn(@"RootCertificateThumbprint", null, true);
			// Content is the only binary column. Every string column here is nullable, while
			// UploadedTimeStamp, IsActive and ExpiryDate are required.
			Content = CreateNullableByteArrayColumn(@"Content");
		}

		public Int32TableColumn Id { get; }

		public NullableStringTableColumn CertificateType { get; }

		public NullableStringTableColumn FileName { get; }

		public NullableStringTableColumn Password { get; }

		public DateTimeOffsetTableColumn UploadedTimeStamp { get; }

		public BooleanTableColumn IsActive { get; }

		public DateTimeOffsetTableColumn ExpiryDate { get; }

		public NullableStringTableColumn Thumbprint { get; }

		public NullableStringTableColumn Label { get; }

		public NullableStringTableColumn Protocol { get; }

		public NullableStringTableColumn RootCertificateThumbprint { get; }

		public NullableByteArrayTableColumn Content { get; }
	}
}
