/*
 * Maps the dbo.LdapConfigurationAttributes table, which stores key/value pairs owned by one LDAP
 * connection configuration row and grouped by an integer Section. The index on LdapConnectionId
 * supports loading all attributes of one connection.
 */
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblLdapConfigurationAttributes : TableBase
    {
        public TblLdapConfigurationAttributes()
            : this(Alias.Auto)
        {
        }

        public TblLdapConfigurationAttributes(Alias alias)
            : base(@"dbo", @"LdapConfigurationAttributes", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            LdapConnectionId = CreateInt32Column("LdapConnectionId", ColumnMeta.ForeignKey<TblLdapConnectionConfigurations>(t => t.Id));
            // Defaults to 0 when an insert omits it. Key is required and holds up to 500 Unicode
            // characters, while Value may be null and holds up to 1000.
            Section = CreateInt32Column("Section", ColumnMeta.DefaultValue(0));
            Key = CreateStringColumn("Key", 500, true);
            Value = CreateNullableStringColumn("Value", 1000, true);

            AddIndex(LdapConnectionId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn LdapConnectionId { get; }

        public Int32TableColumn Section { get; }

        public StringTableColumn Key { get; }

        public NullableStringTableColumn Value { get; }
    }
}
