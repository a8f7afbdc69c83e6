/*
 * Describes the dbo.IdentitySettings table for SqExpress. Each row is one sign-in configuration
 * with an Enabled switch, a client id and secret, an identity URI, certificates kept as Base64
 * text and SCIM client credentials. Rows also hold SSO login and logout URLs, an entity id, and a
 * metadata URL or file name. TblGraphApiClients rows refer to a row here through
 * IdentitySettingsId. No index beyond the primary key is declared.
 */
using SqExpress;
using System;
using System.Data.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblIdentitySettings : TableBase
    {
        public TblIdentitySettings(): this(Alias.Auto)
        {
        }
        public TblIdentitySettings(Alias alias): base("dbo", "IdentitySettings", alias)
        {
            this.Id = base.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // Enabled has no default value, so every insert must set it, while MigrateTo22Required
            // and AutoCreateGroups fall back to false when left out.
            this.Enabled = base.CreateBooleanColumn("Enabled");
            this.ClientId = base.CreateNullableStringColumn("ClientId", default, true, false, default);
            this.ClientSecret = base.CreateNullableStringColumn("ClientSecret", default, true, false, default);
            this.IdentityUri = base.CreateNullableStringColumn("IdentityUri", default, true, false, default);
            // Certificates are stored as Base64 text in columns with no size set, as are the other
            // long strings in this table.
            this.CertificateBase64 = base.CreateNullableStringColumn("CertificateBase64", default, true, false, default);
            this.ScimClientId = base.CreateNullableStringColumn("ScimClientId", default, true, false, default);
            this.ScimClientSecret = base.CreateNullableStringColumn("ScimClientSecret", default, true, false, default);
            // Type is the only string column here that cannot be null, and its declared default
            // value lets an insert leave it out.
            this.Type = base.CreateStringColumn("Type", default, true, false, ColumnMeta.DefaultValue(""));
            this.EntityId = base.CreateNullableStringColumn("EntityId", default, true, false, default);
            this.SSOLoginUrl = base.CreateNullableStringColumn("SSOLoginUrl", default, true, false, default);
            this.SSOLogoutUrl = base.CreateNullableStringColumn("SSOLogoutUrl", default, true, false, default);
            this.IDPSigningCertificateBase64 = base.CreateNullableStringColumn("IDPSigningCertificateBase64", default, true, false, default);
            this.IDPSigningCertificateFilename = base.CreateNullableStringColumn("IDPSigningCertificateFilename", default, true, false, default);
            this.MigrateTo22Required = base.CreateBooleanColumn("MigrateTo22Required", ColumnMeta.DefaultValue(false));
            // Name is the only string column in this table with a length cap, at 150 characters.
            this.Name = base.CreateNullableStringColumn("Name", 150, true, false, default);
            this.AutoCreateGroups = base.CreateBooleanColumn("AutoCreateGroups", ColumnMeta.DefaultValue(false));
            this.MetadataUrl = base.CreateNullableStringColumn("MetadataUrl", default, true, false, default);
            this.MetadataFileName = base.CreateNullableStringColumn("MetadataFileName", default, true, false, default);
        }
        public Int32TableColumn Id { get; }
        public BooleanTableColumn Enabled { get; }
        public NullableStringTableColumn ClientId { get; }
        public NullableStringTableColumn ClientSecret { get; }
        public NullableStringTableColumn IdentityUri { get; }
        public NullableStringTableColumn CertificateBase64 { get; }
        public NullableStringTableColumn ScimClientId { get; }
        public NullableStringTableColumn ScimClientSecret { get; }
        public StringTableColumn Type { get; }
        public NullableStringTableColumn EntityId { get; }
        public NullableStringTableColumn SSOLoginUrl { get; }
        public NullableStringTableColumn SSOLogoutUrl { get; }
        public NullableStringTableColumn IDPSigningCertificateBase64 { get; }
        public NullableStringTableColumn IDPSigningCertificateFilename { get; }
        public BooleanTableColumn MigrateTo22Required { get; }
        public NullableStringTableColumn Name { get; }
        public BooleanTableColumn AutoCreateGroups { get; }
        public NullableStringTableColumn MetadataUrl { get; }
        public NullableStringTableColumn MetadataFileName { get; }
    }
}
