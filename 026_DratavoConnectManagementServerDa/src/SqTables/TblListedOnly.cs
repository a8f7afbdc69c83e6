namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

// Tables that AllTables lists but no part declares. Their one caller (AllTables) only names them,
// so they carry the schema, the table name (as the EF configuration of part 040 maps it) and the alias.

public class TblActivities : global::SqExpress.TableBase
{
    public TblActivities(global::SqExpress.Alias alias) : base("dbo", "Activities", alias) { }
}

public class TblActivityActions : global::SqExpress.TableBase
{
    public TblActivityActions(global::SqExpress.Alias alias) : base("dbo", "ActivityActions", alias) { }
}

public class TblActivityArtefacts : global::SqExpress.TableBase
{
    public TblActivityArtefacts(global::SqExpress.Alias alias) : base("dbo", "ActivityArtefacts", alias) { }
}

public class TblActivityExecutions : global::SqExpress.TableBase
{
    public TblActivityExecutions(global::SqExpress.Alias alias) : base("dbo", "ActivityExecutions", alias) { }
}

public class TblBranding : global::SqExpress.TableBase
{
    public TblBranding(global::SqExpress.Alias alias) : base("dbo", "Branding", alias) { }
}

public class TblCustomMigrationHistory : global::SqExpress.TableBase
{
    public TblCustomMigrationHistory(global::SqExpress.Alias alias) : base("dbo", "_CustomMigrationHistory", alias) { }
}

public class TblDeviceToApiDeviceIds : global::SqExpress.TableBase
{
    public TblDeviceToApiDeviceIds(global::SqExpress.Alias alias) : base("dbo", "DeviceToApiDeviceIds", alias) { }
}

public class TblSecurityUserIdpSessionIndexes : global::SqExpress.TableBase
{
    public TblSecurityUserIdpSessionIndexes(global::SqExpress.Alias alias) : base("dbo", "SecurityUserIdpSessionIndexes", alias) { }
}
