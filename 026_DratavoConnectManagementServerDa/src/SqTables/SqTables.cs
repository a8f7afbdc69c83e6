/*
 * Describes database tables as SqExpress table classes: user-to-group and user-to-role links, user
 * accounts, settings, Slack and SMS templates, SMS limit data, and stored properties with their
 * per-device-group attributes and values. Every class passes schema "dbo" and a table name to
 * TableBase, then builds its columns in the constructor and keeps them in get-only properties that
 * query builders reference. Column metadata (primary key, identity, foreign key, default value) is
 * attached as each column is created, and indexes are added after the columns they cover exist.
 * Foreign keys name another table class and select its Id through a lambda, linking the classes
 * into one model.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>
/// Link table in which a row ties one user Id to one group Id, so a user can sit in many groups and
/// a group can hold many users.
/// </summary>
public class TblSecurityUserGroups : global::SqExpress.TableBase
{
/// <summary>
/// Forwards Alias.Auto, so the instance gets an automatic alias; use the alias overload when a
/// query needs two instances of this table with separate aliases.
/// </summary>
public TblSecurityUserGroups() : this(global::SqExpress.Alias.Auto)
{
}
public TblSecurityUserGroups(global::SqExpress.Alias @alias) : base("dbo", "SecurityUserGroups", @alias)
{
	// Primary key with identity, so the database assigns the value on insert and insert statements
	// should leave this column out.
	this.Id = base.CreateInt32Column("Id", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().Identity())));
	this.SecurityUserId = base.CreateInt32Column("SecurityUserId", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.ForeignKey<TblSecurityUsers>((TblSecurityUsers t) => (t.Id)))));
	this.SecurityGroupId = base.CreateInt32Column("SecurityGroupId", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.ForeignKey<TblSecurityGroups>((TblSecurityGroups t) => (t.Id)))));
	// Two single-column indexes rather than one composite index, so a lookup filtered by group
	// alone or by user alone each has its own index.
	this.AddIndex(((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.SecurityGroupId)));
	this.AddIndex(((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.SecurityUserId)));
}

public global::SqExpress.Int32TableColumn Id { get; }

public global::SqExpress.Int32TableColumn SecurityUserId { get; }

public global::SqExpress.Int32TableColumn SecurityGroupId { get; }
}

/// <summary>
/// Same shape as the user-group link, but each row ties a user Id to a role Id.
/// </summary>
public class TblSecurityUserRoles : global::SqExpress.TableBase
{
public TblSecurityUserRoles() : this(global::SqExpress.Alias.Auto)
{
}
public TblSecurityUserRoles(global::SqExpress.Alias @alias) : base("dbo", "SecurityUserRoles", @alias)
{
	this.Id = base.CreateInt32Column("Id", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().Identity())));
	this.SecurityUserId = base.CreateInt32Column("SecurityUserId", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.ForeignKey<TblSecurityUsers>((TblSecurityUsers t) => (t.Id)))));
	this.SecurityRoleId = base.CreateInt32Column("SecurityRoleId", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.ForeignKey<TblSecurityRoles>((TblSecurityRoles t) => (t.Id)))));
	// One index per foreign key column, so lookups from the role side and from the user side each
	// have their own index.
	this.AddIndex(((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.SecurityRoleId)));
	this.AddIndex(((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.SecurityUserId)));
}

public global::SqExpress.Int32TableColumn Id { get; }

public global::SqExpress.Int32TableColumn SecurityUserId { get; }

public global::SqExpress.Int32TableColumn SecurityRoleId { get; }
}

/// <summary>
/// User account table; link tables, stored properties and their creators reference its Id through
/// foreign keys.
/// </summary>
public class TblSecurityUsers : global::SqExpress.TableBase
{
public TblSecurityUsers() : this(global::SqExpress.Alias.Auto)
{
}
public TblSecurityUsers(global::SqExpress.Alias @alias) : base("dbo", "SecurityUsers", @alias)
{
	this.Id = base.CreateInt32Column("Id", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().Identity())));
	this.IsEnabled = base.CreateBooleanColumn("IsEnabled");
	// The 256 argument is the maximum string length; string columns created without a length, such
	// as PasswordHash, take the library's default size.
	this.FullName = base.CreateNullableStringColumn("FullName", 256);
	this.Email = base.CreateNullableStringColumn("Email", 256);
	this.PasswordHash = base.CreateNullableStringColumn("PasswordHash");
	// UserName is the only non-nullable string column here, so every insert must supply it while
	// the other text columns may stay null.
	this.UserName = base.CreateStringColumn("UserName", 256);
	this.Anonymized = base.CreateBooleanColumn("Anonymized");
	this.IsPasswordChangeRequired = base.CreateBooleanColumn("IsPasswordChangeRequired");
	this.LastLogin = base.CreateNullableDateTimeOffsetColumn("LastLogin");
	this.LastPasswordChange = base.CreateNullableDateTimeOffsetColumn("LastPasswordChange");
	this.Source = base.CreateNullableStringColumn("Source");
	this.ExternalId = base.CreateNullableStringColumn("ExternalId", 256);
	// Defaults to the minimum DateTimeOffset value written as text, so a row inserted without
	// Created gets that earliest timestamp rather than the current time.
	this.Created = base.CreateDateTimeOffsetColumn("Created", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.DefaultValue("0001-01-01T00:00:00.000+00:00"))));
	this.LastModified = base.CreateDateTimeOffsetColumn("LastModified", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.DefaultValue("0001-01-01T00:00:00.000+00:00"))));
	// IsLoggedIn, FailedLoginAttempts and IsLockedOut default to false, 0 and false, so inserts
	// that omit them start a user unlocked with no failed attempts.
	this.IsLoggedIn = base.CreateBooleanColumn("IsLoggedIn", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.DefaultValue(false))));
	this.FailedLoginAttempts = base.CreateInt32Column("FailedLoginAttempts", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.DefaultValue(0))));
	this.IsLockedOut = base.CreateBooleanColumn("IsLockedOut", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.DefaultValue(false))));
	this.LockedOutUntil = base.CreateNullableDateTimeOffsetColumn("LockedOutUntil");
	this.DomainName = base.CreateNullableStringColumn("DomainName", 256);
	// Nullable foreign key, so a user row can exist without referencing any LDAP connection
	// configuration row.
	this.LdapConnectionConfigurationId = base.CreateNullableInt32Column("LdapConnectionConfigurationId", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.ForeignKey<TblLdapConnectionConfigurations>((TblLdapConnectionConfigurations t) => (t.Id)))));
	this.PasswordResetJweToken = base.CreateNullableStringColumn("PasswordResetJweToken");
	this.LastEffectiveRoleListChange = base.CreateDateTimeOffsetColumn("LastEffectiveRoleListChange", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.DefaultValue("0001-01-01T00:00:00.000+00:00"))));
	this.AddIndex(((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.LdapConnectionConfigurationId)));
	// Unique across the three columns together; for example, ExternalId "a" with configuration 3
	// may appear once enabled and once disabled, but a second enabled row with the same pair is
	// rejected.
	this.AddUniqueIndex(((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.ExternalId)), ((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.LdapConnectionConfigurationId)), ((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.IsEnabled)));
}

public global::SqExpress.Int32TableColumn Id { get; }

public global::SqExpress.BooleanTableColumn IsEnabled { get; }

public global::SqExpress.NullableStringTableColumn FullName { get; }

public global::SqExpress.NullableStringTableColumn Email { get; }

public global::SqExpress.NullableStringTableColumn PasswordHash { get; }

public global::SqExpress.StringTableColumn UserName { get; }

public global::SqExpress.BooleanTableColumn Anonymized { get; }

public global::SqExpress.BooleanTableColumn IsPasswordChangeRequired { get; }

public global::SqExpress.NullableDateTimeOffsetTableColumn LastLogin { get; }

public global::SqExpress.NullableDateTimeOffsetTableColumn LastPasswordChange { get; }

public global::SqExpress.NullableStringTableColumn Source { get; }

public global::SqExpress.NullableStringTableColumn ExternalId { get; }

public global::SqExpress.DateTimeOffsetTableColumn Created { get; }

public global::SqExpress.DateTimeOffsetTableColumn LastModified { get; }

public global::SqExpress.BooleanTableColumn IsLoggedIn { get; }

public global::SqExpress.Int32TableColumn FailedLoginAttempts { get; }

public global::SqExpress.BooleanTableColumn IsLockedOut { get; }

public global::SqExpress.NullableDateTimeOffsetTableColumn LockedOutUntil { get; }

public global::SqExpress.NullableStringTableColumn DomainName { get; }

public global::SqExpress.NullableInt32TableColumn LdapConnectionConfigurationId { get; }

public global::SqExpress.NullableStringTableColumn PasswordResetJweToken { get; }

public global::SqExpress.DateTimeOffsetTableColumn LastEffectiveRoleListChange { get; }
}

/// <summary>
/// Settings table holding a name of at most 128 characters and a JSON text payload, both nullable,
/// keyed by an identity Id.
/// </summary>
public class TblSettings : global::SqExpress.TableBase
{
public TblSettings() : this(global::SqExpress.Alias.Auto)
{
}
public TblSettings(global::SqExpress.Alias @alias) : base("dbo", "Settings", @alias)
{
	this.Id = base.CreateInt32Column("Id", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().Identity())));
	this.Name = base.CreateNullableStringColumn("Name", 128);
	this.Json = base.CreateNullableStringColumn("Json");
}

public global::SqExpress.Int32TableColumn Id { get; }

public global::SqExpress.NullableStringTableColumn Name { get; }

public global::SqExpress.NullableStringTableColumn Json { get; }
}

/// <summary>
/// Slack template tied optionally to a rule; Channel is capped at 80 characters and Message at 250.
/// </summary>
public class TblSlackMessageTemplates : global::SqExpress.TableBase
{
public TblSlackMessageTemplates() : this(global::SqExpress.Alias.Auto)
{
}
public TblSlackMessageTemplates(global::SqExpress.Alias @alias) : base("dbo", "SlackMessageTemplates", @alias)
{
	this.Id = base.CreateInt32Column("Id", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().Identity())));
	this.Channel = base.CreateNullableStringColumn("Channel", 80);
	this.Message = base.CreateNullableStringColumn("Message", 250);
	// Nullable foreign key to rules, indexed below so templates can be looked up by rule.
	this.RuleId = base.CreateNullableInt32Column("RuleId", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.ForeignKey<TblRules>((TblRules t) => (t.Id)))));
	this.AddIndex(((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.RuleId)));
}

public global::SqExpress.Int32TableColumn Id { get; }

public global::SqExpress.NullableStringTableColumn Channel { get; }

public global::SqExpress.NullableStringTableColumn Message { get; }

public global::SqExpress.NullableInt32TableColumn RuleId { get; }
}

/// <summary>
/// Holds one non-nullable JSON text column per row, keyed by an identity Id.
/// </summary>
public class TblSmsLimitInfoes : global::SqExpress.TableBase
{
public TblSmsLimitInfoes() : this(global::SqExpress.Alias.Auto)
{
}
public TblSmsLimitInfoes(global::SqExpress.Alias @alias) : base("dbo", "SmsLimitInfoes", @alias)
{
	this.Id = base.CreateInt32Column("Id", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().Identity())));
	this.SmsLimitJsonInfo = base.CreateStringColumn("SmsLimitJsonInfo");
}

public global::SqExpress.Int32TableColumn Id { get; }

public global::SqExpress.StringTableColumn SmsLimitJsonInfo { get; }
}

/// <summary>
/// SMS template with a nullable body and a required recipients string, optionally linked to a rule
/// through an indexed foreign key.
/// </summary>
public class TblSMSTemplates : global::SqExpress.TableBase
{
public TblSMSTemplates() : this(global::SqExpress.Alias.Auto)
{
}
public TblSMSTemplates(global::SqExpress.Alias @alias) : base("dbo", "SMSTemplates", @alias)
{
	this.Id = base.CreateInt32Column("Id", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().Identity())));
	this.TextBody = base.CreateNullableStringColumn("TextBody");
	this.RuleId = base.CreateNullableInt32Column("RuleId", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.ForeignKey<TblRules>((TblRules t) => (t.Id)))));
	this.RecipientsString = base.CreateStringColumn("RecipientsString");
	this.AddIndex(((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.RuleId)));
}

public global::SqExpress.Int32TableColumn Id { get; }

public global::SqExpress.NullableStringTableColumn TextBody { get; }

public global::SqExpress.NullableInt32TableColumn RuleId { get; }

public global::SqExpress.StringTableColumn RecipientsString { get; }
}

/// <summary>
/// Stored property definition; the attribute table below points back at it through its Id.
/// </summary>
public class TblStoredProperties : global::SqExpress.TableBase
{
public TblStoredProperties() : this(global::SqExpress.Alias.Auto)
{
}
public TblStoredProperties(global::SqExpress.Alias @alias) : base("dbo", "StoredProperties", @alias)
{
	this.Id = base.CreateInt32Column("Id", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().Identity())));
	this.PropertyId = base.CreateNullableStringColumn("PropertyId", 256);
	this.Name = base.CreateStringColumn("Name");
	this.CreationDate = base.CreateDateTimeOffsetColumn("CreationDate");
	this.LastModifiedDate = base.CreateDateTimeOffsetColumn("LastModifiedDate");
	// CreatedBy and LastModifiedBy both reference user Ids and are non-nullable, so each row must
	// name existing users for both.
	this.CreatedBy = base.CreateInt32Column("CreatedBy", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.ForeignKey<TblSecurityUsers>((TblSecurityUsers t) => (t.Id)))));
	this.LastModifiedBy = base.CreateInt32Column("LastModifiedBy", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.ForeignKey<TblSecurityUsers>((TblSecurityUsers t) => (t.Id)))));
}

public global::SqExpress.Int32TableColumn Id { get; }

public global::SqExpress.NullableStringTableColumn PropertyId { get; }

public global::SqExpress.StringTableColumn Name { get; }

public global::SqExpress.Int32TableColumn DeviceTypeId { get; }

public global::SqExpress.DateTimeOffsetTableColumn CreationDate { get; }

public global::SqExpress.DateTimeOffsetTableColumn LastModifiedDate { get; }

public global::SqExpress.Int32TableColumn CreatedBy { get; }

public global::SqExpress.Int32TableColumn LastModifiedBy { get; }
}

/// <summary>
/// Per-property attribute row holding a default value and an ambiguity-resolution value, both
/// nullable.
/// </summary>
public class TblStoredPropertyDeviceGroupAttributes : global::SqExpress.TableBase
{
public TblStoredPropertyDeviceGroupAttributes() : this(global::SqExpress.Alias.Auto)
{
}
public TblStoredPropertyDeviceGroupAttributes(global::SqExpress.Alias @alias) : base("dbo", "StoredPropertyDeviceGroupAttributes", @alias)
{
	this.Id = base.CreateInt32Column("Id", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().Identity())));
	this.StoredPropertyId = base.CreateInt32Column("StoredPropertyId", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.ForeignKey<TblStoredProperties>((TblStoredProperties t) => (t.Id)))));
	this.DefaultValue = base.CreateNullableStringColumn("DefaultValue");
	this.AmbiguityResolutionValue = base.CreateNullableStringColumn("AmbiguityResolutionValue");
	// A unique index on StoredPropertyId allows at most one attribute row per stored property.
	this.AddUniqueIndex(((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.StoredPropertyId)));
}

public global::SqExpress.Int32TableColumn Id { get; }

public global::SqExpress.Int32TableColumn StoredPropertyId { get; }

public global::SqExpress.NullableStringTableColumn DefaultValue { get; }

public global::SqExpress.NullableStringTableColumn AmbiguityResolutionValue { get; }
}

/// <summary>
/// Holds the value of a stored property attribute for one device group.
/// </summary>
public class TblStoredPropertyDeviceGroupValues : global::SqExpress.TableBase
{
public TblStoredPropertyDeviceGroupValues() : this(global::SqExpress.Alias.Auto)
{
}
public TblStoredPropertyDeviceGroupValues(global::SqExpress.Alias @alias) : base("dbo", "StoredPropertyDeviceGroupValues", @alias)
{
	// Both key columns are marked primary key, giving a composite key: at most one row per
	// attribute and device group pair, e.g. attribute 5 with group 9 can be stored once.
	this.StoredPropertyDeviceGroupAttributeId = base.CreateInt32Column("StoredPropertyDeviceGroupAttributeId", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().ForeignKey<TblStoredPropertyDeviceGroupAttributes>((TblStoredPropertyDeviceGroupAttributes t) => (t.Id)))));
	this.DeviceGroupId = base.CreateInt32Column("DeviceGroupId", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.PrimaryKey().ForeignKey<TblDeviceGroups>((TblDeviceGroups t) => (t.Id)))));
	this.Value = base.CreateStringColumn("Value");
	// GetUtcDate as default lets the database stamp the current UTC time at insert; defaults apply
	// only on insert, so Updated must be set explicitly when a row changes.
	this.Created = base.CreateDateTimeOffsetColumn("Created", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.DefaultValue(global::SqExpress.SqQueryBuilder.GetUtcDate()))));
	this.Updated = base.CreateDateTimeOffsetColumn("Updated", ((global::SqExpress.ColumnMeta)(global::SqExpress.ColumnMeta.DefaultValue(global::SqExpress.SqQueryBuilder.GetUtcDate()))));
	// Separate index on DeviceGroupId so queries that filter by device group alone have an index
	// to use.
	this.AddIndex(((global::SqExpress.IndexMetaColumn)(global::SqExpress.TableColumn)(this.DeviceGroupId)));
}

public global::SqExpress.Int32TableColumn StoredPropertyDeviceGroupAttributeId { get; }

public global::SqExpress.Int32TableColumn DeviceGroupId { get; }

public global::SqExpress.StringTableColumn Value { get; }

public global::SqExpress.DateTimeOffsetTableColumn Created { get; }

public global::SqExpress.DateTimeOffsetTableColumn Updated { get; }
}

// TblStoredPropertyDeviceTypes, TblSysdiagrams and TblUserDeviceDisplayProperties are in their own files of this folder.
