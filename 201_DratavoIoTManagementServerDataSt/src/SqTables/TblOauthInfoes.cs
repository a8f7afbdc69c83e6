/*
 * Maps the dbo.OauthInfoes table, with one row per OAuth setup. Each row is tied to a protocol
 * definition and a protocol adapter, and optionally to a security user. Endpoint addresses, client
 * credentials and tokens are nullable Unicode text with no size limit, while the request id and
 * the expiry are required integers. Each of the three foreign key columns has its own index for
 * joins and lookups.
 */
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables
{
    public class TblOauthInfoes : TableBase
    {
        public TblOauthInfoes()
            : this(Alias.Auto)
        {
        }

        public TblOauthInfoes(Alias alias)
            : base(@"dbo", @"OauthInfoes", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            AuthorizationUri = CreateNullableStringColumn("AuthorizationUri", null, true);
            ClientId = CreateNullableStringColumn("ClientId", null, true);
            Secret = CreateNullableStringColumn("Secret", null, true);
            TokenUri = CreateNullableStringColumn("TokenUri", null, true);
            RefereshToken = CreateNullableStringColumn("RefereshToken", null, true);
            // OauthRequestId and ExpiresIn are not nullable and have no default, so every insert
            // must supply both, even while the token columns are still null.
            OauthRequestId = CreateInt32Column("OauthRequestId");
            // Both ProtocolId and ProtocolAdapterId are required foreign keys, so a row cannot be
            // stored until the matching definition and adapter rows exist.
            ProtocolId = CreateInt32Column("ProtocolId", ColumnMeta.ForeignKey<TblProtocolDefinitions>(t => t.Id));
            ProtocolAdapterId = CreateInt32Column("ProtocolAdapterId", ColumnMeta.ForeignKey<TblProtocolAdapters>(t => t.Id));
            AccessToken = CreateNullableStringColumn("AccessToken", null, true);
            TokenType = CreateNullableStringColumn("TokenType", null, true);
            RedirectUrl = CreateNullableStringColumn("RedirectUrl", null, true);
            ExpiresIn = CreateInt32Column("ExpiresIn");
            // Nullable foreign key: null leaves the row unlinked to any user, and a non-null value
            // must match an existing security user Id.
            UserId = CreateNullableInt32Column("UserId", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));

            AddIndex(ProtocolAdapterId);
            AddIndex(ProtocolId);
            AddIndex(UserId);
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn AuthorizationUri { get; }

        public NullableStringTableColumn ClientId { get; }

        public NullableStringTableColumn Secret { get; }

        public NullableStringTableColumn TokenUri { get; }

        public NullableStringTableColumn RefereshToken { get; }

        public Int32TableColumn OauthRequestId { get; }

        public Int32TableColumn ProtocolId { get; }

        public Int32TableColumn ProtocolAdapterId { get; }

        public NullableStringTableColumn AccessToken { get; }

        public NullableStringTableColumn TokenType { get; }

        public NullableStringTableColumn RedirectUrl { get; }

        public Int32TableColumn ExpiresIn { get; }

        public NullableInt32TableColumn UserId { get; }
    }
}
