/*
 * Maps the dbo.LdapConnectionConfigurations table, which holds one LDAP server connection per row.
 * Each row has the server address and port, and the encryption, authentication and provider
 * choices stored as integers. It also has optional credentials and a root container, referral
 * flags, a certificate as PEM text and an optional link to a cloud link agent. The unique index on
 * Server and Port stops two rows from pointing at the same endpoint, and a second index serves
 * lookups by agent.
 */
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblLdapConnectionConfigurations : TableBase
    {
        public TblLdapConnectionConfigurations()
            : this(Alias.Auto)
        {
        }

        public TblLdapConnectionConfigurations(Alias alias)
            : base(@"dbo", @"LdapConnectionConfigurations", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            Name = CreateStringColumn("Name", 100, true);
            Server = CreateStringColumn("Server", 250, true);
            Port = CreateInt32Column("Port");
            // The integer choice columns default to 0 when an insert leaves them out. Port has no
            // default, so every insert must supply it.
            DirectoriesEncryptionType = CreateInt32Column("DirectoriesEncryptionType", ColumnMeta.DefaultValue(0));
            DirectoriesAuthenticationType = CreateInt32Column("DirectoriesAuthenticationType", ColumnMeta.DefaultValue(0));
            AcceptUntrustedCertificate = CreateBooleanColumn("AcceptUntrustedCertificate");
            UserName = CreateNullableStringColumn("UserName", 100, true);
            UserPassword = CreateNullableStringColumn("UserPassword", 250, true);
            RootContainer = CreateNullableStringColumn("RootContainer", 500, true);
            ProviderType = CreateInt32Column("ProviderType", ColumnMeta.DefaultValue(0));
            FollowReferrals = CreateBooleanColumn("FollowReferrals");
            FollowStaticReferrals = CreateBooleanColumn("FollowStaticReferrals");
            // Not nullable, so every row needs a Guid value, and the schema does not generate one.
            DirectoryReferenceId = CreateGuidColumn("DirectoryReferenceId");
            RootCertificatePem = CreateNullableStringColumn("RootCertificatePem", null, true);
            LastModified = CreateDateTimeOffsetColumn("LastModified");
            IsActive = CreateBooleanColumn("IsActive");
            CloudLinkAgentId = CreateNullableInt32Column("CloudLinkAgentId", ColumnMeta.ForeignKey<TblCloudLinkAgents>(t => t.Id));

            // Composite unique index. If a row already has a given Server on port 389, the
            // database rejects a second row with that Server on port 389. The same Server on port
            // 636 is still allowed.
            AddUniqueIndex(Server, Port);
            AddIndex(CloudLinkAgentId);
        }

        public Int32TableColumn Id { get; }

        public StringTableColumn Name { get; }

        public StringTableColumn Server { get; }

        public Int32TableColumn Port { get; }

        public Int32TableColumn DirectoriesEncryptionType { get; }

        public Int32TableColumn DirectoriesAuthenticationType { get; }

        public BooleanTableColumn AcceptUntrustedCertificate { get; }

        public NullableStringTableColumn UserName { get; }

        public NullableStringTableColumn UserPassword { get; }

        public NullableStringTableColumn RootContainer { get; }

        public Int32TableColumn ProviderType { get; }

        public BooleanTableColumn FollowReferrals { get; }

        public BooleanTableColumn FollowStaticReferrals { get; }

        public GuidTableColumn DirectoryReferenceId { get; }

        public NullableStringTableColumn RootCertificatePem { get; }

        public DateTimeOffsetTableColumn LastModified { get; }

        public BooleanTableColumn IsActive { get; }

        public NullableInt32TableColumn CloudLinkAgentId { get; }
    }
}
