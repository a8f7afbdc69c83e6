/*
 * Adds to the ancestor pairs of CteRecursive one row per device type that names the type as its
 * own parent at Depth 0. The result is a reflexive closure for queries that match a type together
 * with its ancestors.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SqTables;

using SqExpress;
using SqExpress.Syntax.Names;

namespace Dratavo.IoT.ManagementServer.Services.Database.DeviceTypeClosure;

public class CteTypeRelation : CteBase
{
    public readonly Int32CustomColumn Id;

    public readonly NullableInt32CustomColumn ParentId;

    public readonly Int32CustomColumn Depth;

    public CteTypeRelation(Alias alias = default)
        : base(nameof(CteTypeRelation), alias)
    {
        this.Id = this.CreateInt32Column(nameof(Id));
        this.ParentId = this.CreateNullableInt32Column(nameof(ParentId));
        this.Depth = this.CreateInt32Column(nameof(Depth));
    }

    public override IExprSubQuery CreateQuery()
    {
        var recursiveTypesCte = new CteRecursive();
        TblDeviceTypes deviceTypesForBaseQuery = AllTables.GetDeviceTypes();

        return SqQueryBuilder
            .Select(recursiveTypesCte.Id, recursiveTypesCte.ParentId, recursiveTypesCte.Depth)
            .From(recursiveTypesCte)
            .UnionAll()
            .Select(deviceTypesForBaseQuery.Id, deviceTypesForBaseQuery.Id.As(this.ParentId), SqQueryBuilder.Literal(0).As(this.Depth))
            .From(deviceTypesForBaseQuery)
            .Done();
    }
}
