/*
 * Describes dbo.SecurityGroups. Each row holds a group's name, source, and creation and
 * modification times. A group can optionally be tied to an LDAP connection configuration through
 * an external id and a domain name.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.SecurityGroups.</summary>
public class TblSecurityGroups : TableBase
{
    public TblSecurityGroups() : this(Alias.Auto) { }

    public TblSecurityGroups(Alias alias) : base("dbo", "SecurityGroups", alias)
    {
        this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
        // Name is required. Source has no length given, while ExternalId and DomainName are capped
        // at 256 characters.
        this.Name = this.CreateStringColumn("Name");
        this.Source = this.CreateNullableStringColumn("Source");
        this.ExternalId = this.CreateNullableStringColumn("ExternalId", 256);
        this.Created = this.CreateDateTimeOffsetColumn("Created");
        this.LastModified = this.CreateDateTimeOffsetColumn("LastModified");
        this.DomainName = this.CreateNullableStringColumn("DomainName", 256);
        // This is a nullable foreign key, so a group need not belong to any LDAP configuration.
        this.LdapConnectionConfigurationId = this.CreateNullableInt32Column("LdapConnectionConfigurationId", ColumnMeta.ForeignKey<TblLdapConnectionConfigurations>(t => t.Id));
        // The unique index spans both columns. One ExternalId may appear under different
        // configurations, but only once within a single configuration.
        this.AddUniqueIndex(this.ExternalId, this.LdapConnectionConfigurationId);
        // LdapConnectionConfigurationId also gets its own index for lookups by configuration
        // alone.
        this.AddIndex(this.LdapConnectionConfigurationId);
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
