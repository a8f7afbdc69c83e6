/*
 * Maps dbo.RegistryServiceFetches, which holds a non-null LastNetworkInfoFetch time for a rule
 * through a required, indexed foreign key to TblRules.Id.
 */
using System.CodeDom.Compiler;
using SqExpress;
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblRegistryServiceFetches : SqExpress.TableBase
    {
        public TblRegistryServiceFetches()
            : this(SqExpress.Alias.Auto)
        {
        }

        public TblRegistryServiceFetches(SqExpress.Alias @alias)
            : base("dbo", "RegistryServiceFetches", @alias)
        {
            Id = base.CreateInt32Column("Id", SqExpress.ColumnMeta.PrimaryKey().Identity());
            RuleId = base.CreateInt32Column("RuleId", SqExpress.ColumnMeta.ForeignKey<TblRules>(t => t.Id));
            // DateTimeOffset keeps the UTC offset with the time, and the column has no default, so
            // inserts must supply it.
            LastNetworkInfoFetch = base.CreateDateTimeOffsetColumn("LastNetworkInfoFetch");
            base.AddIndex(RuleId);
        }

        public SqExpress.Int32TableColumn Id { get; }
        public SqExpress.Int32TableColumn RuleId { get; }
        public SqExpress.DateTimeOffsetTableColumn LastNetworkInfoFetch { get; }
    }
}
