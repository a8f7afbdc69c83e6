/*
 * Extends the CteRecursive rows with one depth-0 row per device type that points at the type
 * itself. The result pairs every type with itself and with each ancestor. For a chain A, B, C,
 * type C gets (C,C,0), (C,B,1), (C,A,2) and (C,null,3), and other queries can filter these rows by
 * ParentId and Depth.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using SqExpress;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Value;

namespace Dratavo.Connect.ManagementServer.Services.Database.DeviceTypeClosure
{
    public class CteTypeRelation : CteBase
    {
        public readonly Int32CustomColumn Id;
        public readonly NullableInt32CustomColumn ParentId;
        public readonly Int32CustomColumn Depth;

        public CteTypeRelation(Alias alias = default) : base(nameof(CteTypeRelation), alias)
        {
            this.Id = base.CreateInt32Column(nameof(Id));
            this.ParentId = base.CreateNullableInt32Column(nameof(ParentId));
            this.Depth = base.CreateInt32Column(nameof(Depth));
        }

        public override IExprSubQuery CreateQuery()
        {
            var cteRecursive = new CteRecursive();
            var childDevice = AllTables.GetDeviceTypes();

            // Each ancestor row keeps the recursive depth, its distance up the parent chain.
            return SqQueryBuilder.Select(cteRecursive.Id, cteRecursive.ParentId, cteRecursive.Depth)
                .From(cteRecursive)
                .UnionAll(
                    SqQueryBuilder.Select(childDevice.Id, childDevice.Id.As(this.ParentId), SqQueryBuilder.Literal(0).As(this.Depth))
                        .From(childDevice))
                .Done();
        }
    }
}
