/*
 * Maps the dbo.MigrateStateToEAV table, which has a nullable device id and two Unicode JSON text
 * columns with no size limit.
 */
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblMigrateStateToEAV : TableBase
    {
        public TblMigrateStateToEAV()
            : this(Alias.Auto)
        {
        }

        public TblMigrateStateToEAV(Alias alias)
            : base(@"dbo", @"MigrateStateToEAV", alias)
        {
            // No primary key, identity or index is declared, and every column accepts null. Rows
            // are told apart only by their contents, and the same DeviceId may appear many times.
            DeviceId = CreateNullableInt32Column("DeviceId");
            StateJson = CreateNullableStringColumn("StateJson", null, true);
            StoredPropJson = CreateNullableStringColumn("StoredPropJson", null, true);
        }

        public NullableInt32TableColumn DeviceId { get; }

        public NullableStringTableColumn StateJson { get; }

        public NullableStringTableColumn StoredPropJson { get; }
    }
}
