/*
 * Maps the dbo.UserPreferences table for SqExpress queries, where each row stores one named,
 * nullable string value for a user.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables;

public class TblUserPreferences : TableBase
{
    public TblUserPreferences()
        : this(Alias.Auto)
    {
    }

    public TblUserPreferences(Alias alias)
        : base("dbo", "UserPreferences", alias)
    {
        Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
        // Must match an existing TblSecurityUsers.Id; the index added below serves lookups by
        // user.
        UserId = CreateInt32Column("UserId", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));

        // size: null sets no fixed length for the name or the value.
        PropertyName = CreateNullableStringColumn("PropertyName", isUnicode: true, size: null);
        PropertyValue = CreateNullableStringColumn("PropertyValue", isUnicode: true, size: null);

        AddIndex(UserId);
    }

    public Int32TableColumn Id { get; }

    public Int32TableColumn UserId { get; }

    public NullableStringTableColumn PropertyName { get; }

    public NullableStringTableColumn PropertyValue { get; }
}
