/*
 * Maps the dbo.ProductInformations table, which records installation and product details. The
 * installation id, product version and git hash are Unicode text with no size limit. The row also
 * records whether the EULA was accepted and a host name of up to 255 characters.
 */
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblProductInformations : TableBase
    {
        public TblProductInformations()
            : this(Alias.Auto)
        {
        }

        public TblProductInformations(Alias alias)
            : base(@"dbo", @"ProductInformations", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            InstallationId = CreateNullableStringColumn("InstallationId", null, true);
            ProductVersion = CreateNullableStringColumn("ProductVersion", null, true);
            // Defaults to false when an insert leaves it out, while the other descriptive columns
            // stay null in that case.
            EulaAccepted = CreateBooleanColumn("EulaAccepted", ColumnMeta.DefaultValue(false));
            GitHash = CreateNullableStringColumn("GitHash", null, true);
            Fqdn = CreateNullableStringColumn("Fqdn", 255, true);
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn InstallationId { get; }

        public NullableStringTableColumn ProductVersion { get; }

        public BooleanTableColumn EulaAccepted { get; }

        public NullableStringTableColumn GitHash { get; }

        public NullableStringTableColumn Fqdn { get; }
    }
}
