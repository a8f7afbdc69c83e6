/*
 * Defines a recursive common table expression that pairs every device type with each of its
 * ancestors. The anchor part yields each type with its direct parent at Depth 1. The recursive
 * part moves one level up per step through the stored ParentId and keeps the starting Id.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SqTables;

using SqExpress;
using SqExpress.DataAccess;
using SqExpress.StreamSerializers;
using SqExpress.Syntax.Select;

namespace Dratavo.IoT.ManagementServer.Services.Database.DeviceTypeClosure
{
    public class CteRecursive : CteBase
    {
        public readonly Int32CustomColumn Id;

        public readonly NullableInt32CustomColumn ParentId;

        public readonly Int32CustomColumn Depth;

        public CteRecursive(Alias alias = default)
            : base(nameof(CteRecursive), alias)
        {
            this.Id = this.CreateInt32Column(nameof(Id));
            this.ParentId = this.CreateNullableInt32Column(nameof(ParentId));
            this.Depth = this.CreateInt32Column(nameof(Depth));
        }

        public override IExprSubQuery CreateQuery()
        {
            TblDeviceTypes deviceTypesForBaseQuery = AllTables.GetDeviceTypes();
            TblDeviceTypes deviceTypesForRecursiveQuery = AllTables.GetDeviceTypes();

            var recursiveCte = new CteRecursive();

            // For C under B under A, the anchor gives (C,B,1), (B,A,1) and (A,null,1). Recursion
            // adds (C,A,2) and (B,null,2), then (C,null,3), and stops when a null ParentId joins
            // no row.
            return SqQueryBuilder
                .Select(deviceTypesForBaseQuery.Id, deviceTypesForBaseQuery.ParentId, SqQueryBuilder.Literal(1).As(this.Depth))
                .From(deviceTypesForBaseQuery)
                .UnionAll()
                .Select(recursiveCte.Id, deviceTypesForRecursiveQuery.ParentId, (recursiveCte.Depth + 1).As(this.Depth))
                .From(deviceTypesForRecursiveQuery)
                .InnerJoin(recursiveCte, recursiveCte.ParentId == deviceTypesForRecursiveQuery.Id)
                .Done();
        }
    }
}
