/*
 * Maps the dbo.MacroCounterRanges table, with one row per counter holding its last used value and
 * its upper limit. The CounterId key is supplied by the caller and has no identity.
 */
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Syntax.Type;
using SqExpress.Utils;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblMacroCounterRanges : TableBase
    {
        public TblMacroCounterRanges()
            : this(Alias.Auto)
        {
        }

        public TblMacroCounterRanges(Alias alias)
            : base(@"dbo", @"MacroCounterRanges", alias)
        {
            CounterId = CreateInt32Column("CounterId", ColumnMeta.PrimaryKey());
            // Precision 20 with scale 0 stores whole numbers of up to 20 digits. For example,
            // 18446744073709551615 fits here but does not fit in a 64-bit signed long.
            LastUsedValue = CreateDecimalColumn("LastUsedValue", new DecimalPrecisionScale(20, 0));
            MaxAvailableValue = CreateDecimalColumn("MaxAvailableValue", new DecimalPrecisionScale(20, 0));
        }

        public Int32TableColumn CounterId { get; }

        public DecimalTableColumn LastUsedValue { get; }

        public DecimalTableColumn MaxAvailableValue { get; }
    }
}
