/*
 * Defines a recursive SqExpress CTE over DeviceTypes that links each device type to each of its
 * ancestors with a depth. The anchor emits every type with its own ParentId at depth 1. Each
 * recursive step joins a row's ParentId to a DeviceTypes Id and emits the same Id with that
 * parent's ParentId at depth plus 1. For a chain A, B, C, type C gets (C,B,1), (C,A,2) and
 * (C,null,3), and recursion stops because a null ParentId matches no row.
 */
using SqExpress;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Value;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;

namespace Dratavo.Connect.ManagementServer.Services.Database.DeviceTypeClosure
{
    public class CteRecursive : CteBase
    {
        public readonly Int32CustomColumn Id;
        public readonly NullableInt32CustomColumn ParentId;
        public readonly Int32CustomColumn Depth;

        public CteRecursive(Alias alias = default) : base(nameof(CteRecursive), alias)
        {
            this.Id = base.CreateInt32Column(nameof(Id));
            this.ParentId = base.CreateNullableInt32Column(nameof(ParentId));
            this.Depth = base.CreateInt32Column(nameof(Depth));
        }

        public override IExprSubQuery CreateQuery()
        {
            var rootDevice = AllTables.GetDeviceTypes();
            var childDevice = AllTables.GetDeviceTypes();
            // A second instance of this CTE lets the recursive member refer to the CTE itself.
            var cteRecursive = new CteRecursive();

            return SqQueryBuilder.Select(rootDevice.Id, rootDevice.ParentId, SqQueryBuilder.Literal(1).As(this.Depth))
                .From(rootDevice)
                .UnionAll(
                    SqQueryBuilder.Select(cteRecursive.Id, childDevice.ParentId, (cteRecursive.Depth + 1).As(this.Depth))
                        .From(childDevice)
                        .InnerJoin(cteRecursive, cteRecursive.ParentId == childDevice.Id))
                .Done();
        }
    }
}
