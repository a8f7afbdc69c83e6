/*
 * Maps the SecurityGroups table, where a group can be tied to an LDAP connection configuration and
 * identified there by an external id.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblSecurityGroups : TableBase {
        public TblSecurityGroups() : this(Alias.Auto) {
        }

        public TblSecurityGroups(Alias alias) : base("dbo", "SecurityGroups", alias) {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            Name = CreateStringColumn(nameof(Name), null, true);
            Source = CreateNullableStringColumn(nameof(Source), null, true);
            // ExternalId and DomainName are capped at 256 characters, while Name and Source have
            // no length given.
            ExternalId = CreateNullableStringColumn(nameof(ExternalId), 256, true);
            Created = CreateDateTimeOffsetColumn(nameof(Created));
            LastModified = CreateDateTimeOffsetColumn(nameof(LastModified));
            DomainName = CreateNullableStringColumn(nameof(DomainName), 256, true);
            // LdapConnectionConfigurationId is nullable, so a group need not reference a
            // configuration. When it is set, it must match an Id in
            // TblLdapConnectionConfigurations.
            LdapConnectionConfigurationId = CreateNullableInt32Column(nameof(LdapConnectionConfigurationId), ColumnMeta.ForeignKey<TblLdapConnectionConfigurations>(t => t.Id));

            // Under this unique index, an external id may repeat across different LDAP
            // configurations but not within one. The next index serves lookups by configuration.
            AddUniqueIndex(ExternalId, LdapConnectionConfigurationId);
            AddIndex(LdapConnectionConfigurationId);
        }

        public Int32TableColumn Id { get; }

        public StringTableColumn Name { get; }

        public NullableStringTableColumn Source { get; }

        public NullableStringTableColumn ExternalId { get; }

        public DateTimeOffsetTableColumn Created { get; }

        public DateTimeOffsetTableColumn LastModified { get; }

        public NullableStringTableColumn DomainName { get; }

        public NullableInt32TableColumn LdapConnectionConfigurationId { get; }
    }
}
