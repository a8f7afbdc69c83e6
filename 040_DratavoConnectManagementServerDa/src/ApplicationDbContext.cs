/*
 * Entity Framework Core context for the management server's SQL Server database: it exposes one
 * set per mapped table or view, and applies a schema and per-entity configuration when the model
 * is built. A read-only flag, fixed at construction, turns SaveChanges and SaveChangesAsync into
 * no-ops. When that flag is set, the SqExpress handle from CreateSqDatabase also drops Exec and
 * Statement calls. BeginTransaction keeps the last transaction it opened in a field, so later
 * calls that allow nesting join it instead of opening another. The SqExpress handle builds each
 * command on the context's own connection and current transaction, so SqExpress and EF work on the
 * same transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;
using Dratavo.Connect.ManagementServer.DataStructures.CustomMigrations;
using Dratavo.Connect.ManagementServer.DataStructures.DeviceFiles;
using Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;
using Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Threading;
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.DbMetadata;
using SqExpress.SqlExport;
using SqExpress.StatementSyntax;
using Rule = Dratavo.Connect.ManagementServer.DataStructures.RuleEntities.Rule;
using DataFromDevice = Dratavo.Connect.ManagementServer.DataStructures.DeviceFiles.DataFromDevice;

namespace Dratavo.Connect.ManagementServer.Database
{
    /// <summary>
    /// Each context holds its own read-only flag, command timeout and current transaction, so these
    /// settings are per instance and are not shared between contexts.
    /// </summary>
    public class ApplicationDbContext : DbContext
    {
        /// <summary>
        /// The context's own connection, for queries run outside EF (Dapper); it is left open or
        /// closed as the context has it.
        /// </summary>
        public DbConnection GetConnection() => Database.GetDbConnection();

        /// <summary>
        /// isReadOnly is kept for the life of the context and cannot be changed after construction.
        /// commandTimeoutSeconds sets the timeout on the EF database facade, which also carries it
        /// over to SqExpress commands. For example, passing null gives 60 seconds, and passing 30
        /// gives 30.
        /// </summary>
        public ApplicationDbContext(DbContextOptions contextOptions, bool isReadOnly, int? commandTimeoutSeconds = null)
            : base(contextOptions)
        {
            // Read by SaveChanges, SaveChangesAsync and CreateSqDatabase to decide whether writes
            // go through.
            this.isReadOnly = isReadOnly;
            // The ?? falls back to the 60-second constant only when no timeout is given; an
            // explicit 0 is passed on as 0.
            this.Database?.SetCommandTimeout(commandTimeoutSeconds ?? defaultCommandTimeoutInSec);
        }

        /// <summary>
        /// Maps to the database scalar function dbo.IpAddressToInt. Used inside a LINQ query, EF
        /// turns the call into SQL. Called directly in C#, the method body runs and returns null.
        /// </summary>
        [DbFunction("IpAddressToInt", "dbo")]
        public static long? IpAddressToInt(string ipAddress) => null;

        /// <summary>
        /// The DbSet properties are virtual, so a derived context can override them. Their column
        /// and key mapping comes from the matching config classes applied in OnModelCreating.
        /// </summary>
        public virtual DbSet<ApplicationConfig> ApplicationConfigs { get; set; }
        public virtual DbSet<UserPreferences> UserPreferences { get; set; }
        public virtual DbSet<ProtocolDefinition> ProtocolDefinitions { get; set; }
        public virtual DbSet<ProtocolAdapter> ProtocolAdapters { get; set; }
        public virtual DbSet<ProtocolInstance> ProtocolInstances { get; set; }
        public virtual DbSet<DeviceType> DeviceTypes { get; set; }
        public virtual DbSet<Device> Devices { get; set; }
        public virtual DbSet<DeviceGroup> DeviceGroups { get; set; }
        public virtual DbSet<DeviceGroupClosure> DeviceGroupClosure { get; set; }
        public virtual DbSet<DeviceStatusFlagHistory> DeviceStatusFlagHistories { get; set; }
        public virtual DbSet<DeviceTypeClosure> DeviceTypeClosure { get; set; }
        public virtual DbSet<DeviceToApiDeviceId> DeviceToApiDeviceIds { get; set; }
        public virtual DbSet<EmailTemplate> EmailTemplates { get; set; }
        public virtual DbSet<SMSTemplate> SMSTemplates { get; set; }
        public virtual DbSet<DeviceInDeviceGroup> DeviceInDeviceGroups { get; set; }
        public virtual DbSet<ProtocolToProtocolAdapter> ProtocolToProtocolAdapters { get; set; }
        public virtual DbSet<ProtocolToDeviceType> ProtocolToDeviceType { get; set; }
        public virtual DbSet<Rule> Rules { get; set; }
        public virtual DbSet<RuleTypeEnumDetails> RuleTypeEnumDetails { get; set; }
        public virtual DbSet<DeviceNote> DeviceNotes { get; set; }
        public virtual DbSet<ApiClient> ApiClients { get; set; }
        public virtual DbSet<ApiRefreshToken> ApiRefreshTokens { get; set; }
        public virtual DbSet<GroupNote> GroupNotes { get; set; }
        public virtual DbSet<Setting> Settings { get; set; }

        /// <summary>
        /// The saved-report query sets: one set for the query and one for its columns, plus link
        /// sets tying a query to device, group and device-type ids.
        /// </summary>
        public virtual DbSet<SavedReportQuery> SavedReportQuerys { get; set; }
        public virtual DbSet<SavedReportQueryColumn> SavedReportQueryColumns { get; set; }
        public virtual DbSet<SavedReportQueryToDeviceIds> SavedReportQueryToDeviceIds { get; set; }
        public virtual DbSet<SavedReportQueryToGroupIds> SavedReportQueryToGroupIds { get; set; }
        public virtual DbSet<SavedReportQueryToDeviceTypeIds> SavedReportQueryToDeviceTypeIds { get; set; }

        public virtual DbSet<ActionConfiguration> ActionConfiguration { get; set; }
        public virtual DbSet<ActionConfigurationDeviceType> ActionConfigurationDeviceType { get; set; }
        public virtual DbSet<Permission> Permissions { get; set; }
        public virtual DbSet<SecurityRole> SecurityRoles { get; set; }
        public virtual DbSet<SecurityUser> SecurityUsers { get; set; }
        public virtual DbSet<SecurityGroup> SecurityGroups { get; set; }
        public virtual DbSet<SecurityUserRole> SecurityUserRoles { get; set; }
        public virtual DbSet<SecurityRoleGroup> SecurityRoleGroup { get; set; }
        public virtual DbSet<SecurityRoleDeviceGroup> SecurityRoleDeviceGroups { get; set; }
        public virtual DbSet<SecurityRoleDeviceType> SecurityRoleDeviceTypes { get; set; }
        public virtual DbSet<SecurityUserGroup> SecurityUserGroups { get; set; }
        public virtual DbSet<SecurityUserIdpSessionIndex> SecurityUserIdpSessionIndexes { get; set; }
        public virtual DbSet<RolePermission> RolePermissions { get; set; }
        public virtual DbSet<LdapConnectionConfiguration> LdapConnectionConfigurations { get; set; }
        public virtual DbSet<LdapConfigurationAttribute> LdapConfigurationAttributes { get; set; }
        public virtual DbSet<License> Licenses { get; set; }
        public virtual DbSet<ProductInformation> ProductInformation { get; set; }
        public virtual DbSet<Branding> Branding { get; set; }
        public virtual DbSet<AutoEnrollmentSchedule> AutoEnrollmentSchedules { get; set; }
        public virtual DbSet<IdentitySettings> IdentitySettings { get; set; }
        public virtual DbSet<ReportSchedule> ReportSchedule { get; set; }
        public virtual DbSet<AutoNameIncrementer> AutoNameIncrementers { get; set; }
        public virtual DbSet<ConnectCertificate> ConnectCertificates { get; set; }
        public virtual DbSet<CertificateAuthorityTemplate> CertificateAuthorityTemplates { get; set; }
        public virtual DbSet<CertificateTemplate> CertificateTemplates { get; set; }
        public virtual DbSet<Certificate> Certificates { get; set; }
        public virtual DbSet<DeviceToCertificate> DeviceToCertificates { get; set; }

        public virtual DbSet<DataFromDevice> DataFromDevice { get; set; }

        public virtual DbSet<DeviceImage> DeviceImages { get; set; }

        public virtual DbSet<Canvas> Canvases { get; set; }
        public virtual DbSet<CanvasDeviceGroup> CanvasDeviceGroups { get; set; }

        public virtual DbSet<SmsLimitInfo> SmsLimitInfoes { get; set; }

        public virtual DbSet<RegistryServiceFetches> RegistryServiceFetches { get; set; }

        public virtual DbSet<FeatureToggle> FeatureToggles { get; set; }
        public virtual DbSet<PropertyBasedGroupMaping> PropertyBasedGroupMappings { get; set; }
        public virtual DbSet<DeviceTypeInGroupMapping> DeviceTypesInGroupMappings {get;set;}
        public virtual DbSet<GroupMappingsCustomAttribute> GroupMappingCustomAttributes { get; set; }

        public virtual DbSet<InventoryDevice> InventoryDevices { get; set; }

        public virtual DbSet<DataEncryptionKey> DataEncryptionKeys { get; set; }

        public virtual DbSet<StoredProperty> StoredProperties { get; set; }
        public virtual DbSet<StoredPropertyDeviceGroupValue> StoredPropertyDeviceGroupValues { get; set; }
        public virtual DbSet<StoredPropertyDeviceGroupAttribute> StoredPropertyDeviceGroupAttributes { get; set; }
        public virtual DbSet<StoredPropertyExpression> StoredPropertyExpressions { get; set; }

        public virtual DbSet<InventoryReport> InventoryReports { get; set; }
        public virtual DbSet<InventoryReportWarning> InventoryReportWarnings { get; set; }
        public virtual DbSet<InventoryReportDevice> InventoryReportDevices { get; set; }
        public virtual DbSet<InventoryReportProtocolAdapterConfig> InventoryReportProtocolAdapterConfigs { get; set; }

        public virtual DbSet<ClusterManagementServer> ClusterManagementServers { get; set; }
        public virtual DbSet<ClusterManagementServerBoss> ClusterManagementServerBoss { get; set; }
        public virtual DbSet<ClusterManagementServerConnectedPa> ClusterManagementServerConnectedPas { get; set; }
        public virtual DbSet<ClusterComponentHealthState> ClusterComponentsHealthState { get; set; }
        public virtual DbSet<ClusterComponentCertificateData> ClusterComponentsHealthCertificatesData { get; set; }

        public virtual DbSet<SlackMessageTemplate> SlackMessageTemplates { get; set; }

        public virtual DbSet<MacrosNumCounterRange> MacroCounterRanges { get; set; }

        //Views
        public virtual DbSet<ViewRuleActionConfiguration> ViewRuleActionConfigurations { get; set; }
        /// <summary>
        /// These view-backed sets are configured by the View*Config classes applied in
        /// OnModelCreating.
        /// </summary>
        public virtual DbSet<ViewRuleFileToken> ViewRuleFileTokens { get; set; }
        public virtual DbSet<ViewActionConfigurationFileTokens> ViewActionConfigurationFileTokens { get; set; }
        public virtual DbSet<ViewRuleCertTemplate> ViewRuleCertTemplates { get; set; }
        public virtual DbSet<ViewSecurityUserEffectiveSecurityRole> ViewSecurityUserEffectiveSecurityRoles { get; set; }
        public virtual DbSet<ApiClientPermission> ApiClientPermissions { get; set; }

        public virtual DbSet<CloudLinkAgent> CloudLinkAgents { get; set; }
        public virtual DbSet<CloudLinkAgentCertificate> CloudLinkAgentCertificates { get; set; }

        public virtual DbSet<CertificateHistory> CertificateHistories { get; set; }
        public virtual DbSet<CertificateHistoryDbView> CertificateAndHistoryViews { get; set; }
        public virtual DbSet<GraphApiClient> GraphApiClients { get; set; }
        public virtual DbSet<SavedSearch> SavedSearches { get; set; }

        public virtual DbSet<StoredPropertyDeviceType> StoredPropertyDeviceTypes { get; set; }

        public virtual DbSet<FirmwareFile> FirmwareFiles { get; set; }
        public virtual DbSet<FirmwareFileToDeviceType> FirmwareFileToDeviceTypes { get; set; }
        public virtual DbSet<FirmwareFileToModel> FirmwareFileToModels { get; set; }

        public virtual DbSet<ActivityInitiatorEntity> ActivityInitiators { get; set; }
        /// <summary>
        /// Keeps records of custom migrations and is configured like any other entity, by
        /// CustomMigrationHistoryEntityConfig.
        /// </summary>
        public virtual DbSet<CustomMigrationHistoryEntity> CustomMigrationHistory { get; set; }
        public virtual DbSet<ActivityEntity> Activities { get; set; }
        public virtual DbSet<ActivityActionEntity> ActivityActions { get; set; }
        public virtual DbSet<ActivityTargetEntity> ActivityTargets { get; set; }
        public virtual DbSet<ActivityExecutionEntity> ActivityExecutions { get; set; }
        public virtual DbSet<ActivityArtefactEntity> ActivityArtefacts { get; set; }

        public virtual DbSet<ScheduledDeleteItem> ScheduledDeleteItems { get; set; }

        /// <summary>
        /// Returns a proxy over a database transaction. If the last transaction opened here is
        /// still attached to its proxy and nesting is allowed, the caller gets a nested proxy over
        /// that same transaction. Otherwise a new transaction is started and becomes the current
        /// one.
        /// </summary>
        public virtual IDbContextTransactionProxy BeginTransaction(bool allowToBeNested = true)
        {
            // A stored proxy whose Transaction is null counts as having no transaction, so the
            // next call opens a fresh one.
            var currentDbTransaction = this.currentTransaction?.Transaction;

            if (currentDbTransaction != null && allowToBeNested)
            {
                // The nested proxy is returned but not stored, so currentTransaction still points
                // to the outer proxy that opened the transaction.
                return new DbContextNestedTransactionProxy(currentDbTransaction);
            }

            // Reached when there is no live transaction, or when allowToBeNested is false. In the
            // second case the new transaction replaces the stored proxy.
            var newTransaction = this.Database.BeginTransaction();
            // The stored field is what later calls check, so a later BeginTransaction can join
            // this transaction.
            this.currentTransaction = new DbContextTransactionProxy(newTransaction);

            return this.currentTransaction;
        }

        /// <summary>
        /// Passes this context and the predicate unchanged to ContextExtensions.DeleteWhere. It is
        /// virtual so a derived context can replace the behaviour.
        /// </summary>
        public virtual void DeleteWhere<T>(Expression<Func<T, bool>> filter) where T : class
        {
            ContextExtensions.DeleteWhere<T>(this, filter);
        }

        /// <summary>
        /// The async form of DeleteWhere. It returns the task from ContextExtensions without
        /// awaiting it.
        /// </summary>
        public virtual Task DeleteWhereAsync<T>(Expression<Func<T, bool>> filter) where T : class
        {
            return ContextExtensions.DeleteWhereAsync<T>(this, filter);
        }

        /// <summary>
        /// Passes the expression, the sort direction and the count unchanged to
        /// ContextExtensions.BatchDelete. By its type, this expression maps an entity to a TKey
        /// rather than to a bool.
        /// </summary>
        public virtual void BatchDelete<T, TKey>(Expression<Func<T, TKey>> filter, bool asc, int count) where T : class
        {
            ContextExtensions.BatchDelete<T, TKey>(this, filter, asc, count);
        }

        /// <summary>
        /// For a read-only context no changes are written and 0 is returned. The change tracker is
        /// left as it is, so tracked changes stay pending and are not an error.
        /// </summary>
        public override int SaveChanges()
        {
            // Checked before the base call, so no SQL is sent and no SaveChanges interceptors or
            // events run for a read-only context.
            if (this.isReadOnly)
            {
                return 0;
            }

            return base.SaveChanges();
        }

        /// <summary>
        /// The async form of SaveChanges, with the same read-only rule: it returns 0 at once and
        /// never looks at the cancellation token.
        /// </summary>
        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (this.isReadOnly)
            {
                return 0;
            }

            // ConfigureAwait(false) lets the continuation run without the captured synchronization
            // context.
            return await base.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a SqExpress database over this context's connection, with commands rendered as
        /// T-SQL by TSqlExporter.Default. On a read-only context the result is wrapped so that Exec
        /// and Statement calls do nothing.
        /// </summary>
        public virtual ISqDatabase CreateSqDatabase()
        {
            // The connection is read from the EF database facade once, when the SqDatabase is
            // built. The command factory below reads it again for each command.
            ISqDatabase result = new SqDatabase<DbConnection>(
                DatabaseConnectionHelper.Connection(this.Database),
                (conn, sql) =>
                {
                    // The factory ignores its conn argument and asks the facade for the connection
                    // each time it builds a command.
                    var command = DatabaseConnectionHelper.Connection(this.Database).CreateCommand();
                    command.CommandText = sql;
                    // Each command gets the EF transaction in force when the command is created.
                    // This includes one opened through BeginTransaction, so SqExpress and EF
                    // changes commit or roll back together.
                    command.Transaction = DatabaseConnectionHelper.Transaction(this.Database);
                    // Takes the timeout set on the facade, normally the one set in the
                    // constructor. It uses 60 seconds only if that timeout is null.
                    command.CommandTimeout = this.Database.GetCommandTimeout() ?? defaultCommandTimeoutInSec;
                    return command;
                },
                TSqlExporter.Default,
                false
            );

            // The wrapper is applied only to read-only contexts. For a writable context the
            // SqDatabase is returned as built.
            if (this.isReadOnly)
            {
                result = new ReadOnlySqDatabase(result);
            }

            return result;
        }

        /// <summary>
        /// Called by EF when the model is built. Every mapped type, views included, gets its keys,
        /// columns and relations from its own configuration class.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Tables and views whose configuration names no schema are placed in dbo.
            modelBuilder.HasDefaultSchema ("dbo");

            // Each ApplyConfiguration call runs that class's Configure method against the entity
            // builder. An entity whose config is not applied here is mapped only by EF
            // conventions.
            modelBuilder.ApplyConfiguration(new ActionConfigurationConfig());
            modelBuilder.ApplyConfiguration(new ApiClientConfig());
            modelBuilder.ApplyConfiguration(new ApiClientPermissionConfig());
            modelBuilder.ApplyConfiguration(new ApiRefreshTokenConfig());
            modelBuilder.ApplyConfiguration(new ApplicationConfigConfig());
            modelBuilder.ApplyConfiguration(new AutoEnrollmentScheduleConfig());
            modelBuilder.ApplyConfiguration(new AutoNameIncrementerConfig());
            modelBuilder.ApplyConfiguration(new BrandingConfig());
            modelBuilder.ApplyConfiguration(new CanvasConfig());
            modelBuilder.ApplyConfiguration(new CanvasDeviceGroupConfig());
            modelBuilder.ApplyConfiguration(new CertificateConfig());
            modelBuilder.ApplyConfiguration(new CertificateAuthorityTemplateConfig());
            modelBuilder.ApplyConfiguration(new CertificateTemplateConfig());
            modelBuilder.ApplyConfiguration(new ClusterComponentCertificateDataConfig());
            modelBuilder.ApplyConfiguration(new ClusterComponentHealthStateConfig());
            modelBuilder.ApplyConfiguration(new ClusterManagementServerConfig());
            modelBuilder.ApplyConfiguration(new ClusterManagementServerBossConfig());
            modelBuilder.ApplyConfiguration(new ClusterManagementServerConnectedPaConfig());
            modelBuilder.ApplyConfiguration(new ConnectCertificateConfig());
            modelBuilder.ApplyConfiguration(new DataEncryptionKeyConfig());
            modelBuilder.ApplyConfiguration(new DataFromDeviceConfig());
            modelBuilder.ApplyConfiguration(new DeviceConfig());
            modelBuilder.ApplyConfiguration(new DeviceGroupConfig());
            modelBuilder.ApplyConfiguration(new DeviceGroupClosureConfig());
            modelBuilder.ApplyConfiguration(new DeviceImageConfig());
            modelBuilder.ApplyConfiguration(new DeviceInDeviceGroupConfig());
            modelBuilder.ApplyConfiguration(new DeviceNoteConfig());
            modelBuilder.ApplyConfiguration(new DeviceStatusFlagHistoryConfig());
            modelBuilder.ApplyConfiguration(new DeviceToCertificateConfig());
            modelBuilder.ApplyConfiguration(new DeviceTypeConfig());
            modelBuilder.ApplyConfiguration(new DeviceTypeClosureConfig());
            modelBuilder.ApplyConfiguration(new DeviceTypeInGroupMappingConfig());
            modelBuilder.ApplyConfiguration(new DeviceToApiDeviceIdConfig());
            modelBuilder.ApplyConfiguration(new EmailTemplateConfig());
            modelBuilder.ApplyConfiguration(new FeatureToggleConfig());
            modelBuilder.ApplyConfiguration(new GroupMappingsCustomAttributeConfig());
            modelBuilder.ApplyConfiguration(new GroupNoteConfig());
            modelBuilder.ApplyConfiguration(new IdentitySettingsConfig());
            modelBuilder.ApplyConfiguration(new InventoryDeviceConfig());
            modelBuilder.ApplyConfiguration(new InventoryReportConfig());
            modelBuilder.ApplyConfiguration(new InventoryReportDeviceConfig());
            modelBuilder.ApplyConfiguration(new InventoryReportProtocolAdapterConfigConfig());
            modelBuilder.ApplyConfiguration(new InventoryReportWarningConfig());
            modelBuilder.ApplyConfiguration(new LdapConnectionConfigurationConfig());
            modelBuilder.ApplyConfiguration(new LdapConfigurationAttributeConfig());
            modelBuilder.ApplyConfiguration(new LicenseConfig());
            modelBuilder.ApplyConfiguration(new PermissionConfig());
            modelBuilder.ApplyConfiguration(new ProductInformationConfig());
            modelBuilder.ApplyConfiguration(new PropertyBasedGroupMapingConfig());
            modelBuilder.ApplyConfiguration(new ProtocolAdapterConfig());
            modelBuilder.ApplyConfiguration(new ProtocolDefinitionConfig());
            modelBuilder.ApplyConfiguration(new ProtocolInstanceConfig());
            modelBuilder.ApplyConfiguration(new ProtocolToDeviceTypeConfig());
            modelBuilder.ApplyConfiguration(new ProtocolToProtocolAdapterConfig());
            modelBuilder.ApplyConfiguration(new RegistryServiceFetchesConfig());
            modelBuilder.ApplyConfiguration(new ReportScheduleConfig());
            modelBuilder.ApplyConfiguration(new RolePermissionConfig());
            modelBuilder.ApplyConfiguration(new RuleConfig());
            modelBuilder.ApplyConfiguration(new RuleTypeEnumDetailsConfig());
            modelBuilder.ApplyConfiguration(new SavedReportQueryConfig());
            modelBuilder.ApplyConfiguration(new SavedReportQueryColumnConfig());
            modelBuilder.ApplyConfiguration(new SavedReportQueryToDeviceIdsConfig());
            modelBuilder.ApplyConfiguration(new SavedReportQueryToGroupIdsConfig());
            modelBuilder.ApplyConfiguration(new SavedReportQueryToDeviceTypeIdsConfig());
            modelBuilder.ApplyConfiguration(new SecurityGroupConfig());
            modelBuilder.ApplyConfiguration(new SecurityRoleDeviceGroupConfig());
            modelBuilder.ApplyConfiguration(new SecurityRoleConfig());
            modelBuilder.ApplyConfiguration(new SecurityRoleDeviceTypeConfig());
            modelBuilder.ApplyConfiguration(new SecurityRoleGroupConfig());
            modelBuilder.ApplyConfiguration(new SecurityUserConfig());
            modelBuilder.ApplyConfiguration(new SecurityUserGroupConfig());
            modelBuilder.ApplyConfiguration(new SecurityUserRoleConfig());
            modelBuilder.ApplyConfiguration(new SecurityUserIdpSessionIndexConfig());
            modelBuilder.ApplyConfiguration(new SettingConfig());
            modelBuilder.ApplyConfiguration(new SlackMessageTemplateConfig());
            modelBuilder.ApplyConfiguration(new SmsLimitInfoConfig());
            modelBuilder.ApplyConfiguration(new SMSTemplateConfig());
            modelBuilder.ApplyConfiguration(new StoredPropertyConfig());
            modelBuilder.ApplyConfiguration(new StoredPropertyDeviceGroupAttributeConfig());
            modelBuilder.ApplyConfiguration(new StoredPropertyDeviceGroupValuesConfig());
            modelBuilder.ApplyConfiguration(new StoredPropertyExpressionConfig());
            modelBuilder.ApplyConfiguration(new UserPreferencesConfig());

            // The view configurations come after the table configurations. From here the list also
            // covers cloud-link, certificate history, firmware and activity-tracking entities.
            modelBuilder.ApplyConfiguration(new ViewRuleActionConfigurationsConfig());
            modelBuilder.ApplyConfiguration(new ViewRuleFileTokensConfig());
            modelBuilder.ApplyConfiguration(new ViewActionConfigurationFileTokensConfig());
            modelBuilder.ApplyConfiguration(new ViewRuleCertTemplatesConfig());
            modelBuilder.ApplyConfiguration(new ViewSecurityUserEffectiveSecurityRolesConfig());
            modelBuilder.ApplyConfiguration(new MacrosNumCounterRangeConfig());
            modelBuilder.ApplyConfiguration(new CloudLinkAgentConfig());
            modelBuilder.ApplyConfiguration(new CloudLinkAgentCertificateConfig());
            modelBuilder.ApplyConfiguration(new CertificateHistoryConfig());
            modelBuilder.ApplyConfiguration(new CertificateHistoryDbViewConfig());
            modelBuilder.ApplyConfiguration(new GraphApiClientConfig());
            modelBuilder.ApplyConfiguration(new SavedSearchesConfig());

            modelBuilder.ApplyConfiguration(new StoredPropertyDeviceTypeConfig());

            modelBuilder.ApplyConfiguration(new FirmwareFileConfig());
            modelBuilder.ApplyConfiguration(new FirmwareFileToDeviceTypeConfig());
            modelBuilder.ApplyConfiguration(new FirmwareFileToModelConfig());
            modelBuilder.ApplyConfiguration(new CustomMigrationHistoryEntityConfig());

            modelBuilder.ApplyConfiguration(new ActivityInitiatorConfig());
            modelBuilder.ApplyConfiguration(new ActivityEntityConfig());
            modelBuilder.ApplyConfiguration(new ActivityActionConfig());
            modelBuilder.ApplyConfiguration(new ActivityTargetConfig());
            modelBuilder.ApplyConfiguration(new ActivityExecutionConfig());
            modelBuilder.ApplyConfiguration(new ActivityArtefactConfig());
            modelBuilder.ApplyConfiguration(new ScheduledForDeleteItemsConfig());
        }

        /// <summary>
        /// volatile, so a read on any thread sees the value written by the constructor.
        /// </summary>
        private volatile bool isReadOnly;
        /// <summary>
        /// Used in two places: the constructor when no timeout is given, and CreateSqDatabase when
        /// the facade reports none.
        /// </summary>
        private const int defaultCommandTimeoutInSec = 60;

        /// <summary>
        /// Holds the proxy from the last non-nested BeginTransaction. Nothing in this class clears
        /// it.
        /// </summary>
        private IDbContextManagedTransactionProxy currentTransaction;

        /// <summary>
        /// A pass-through ISqDatabase for read-only contexts: queries, metadata, transactions and
        /// disposal go to the wrapped database. Exec and Statement return a completed task without
        /// running anything.
        /// </summary>
        private class ReadOnlySqDatabase : ISqDatabase
        {
            /// <summary>
            /// The wrapped SqDatabase, which does all the real work.
            /// </summary>
            private readonly ISqDatabase target;

            /// <summary>
            /// Takes the wrapped database as is and does not check it for null.
            /// </summary>
            public ReadOnlySqDatabase(ISqDatabase target)
            {
                this.target = target;
            }

            /// <summary>
            /// Disposing the wrapper disposes the wrapped database. The caller should dispose only
            /// one of the two.
            /// </summary>
            public void Dispose()
            {
                this.target.Dispose();
            }

            /// <summary>
            /// Transactions still open as normal, so read queries can run inside one even though
            /// writes are dropped.
            /// </summary>
            public ISqTransaction BeginTransaction()
            {
                return this.target.BeginTransaction();
            }

            public ISqTransaction BeginTransactionOrUseExisting(out bool isNewTransaction)
            {
                return this.target.BeginTransactionOrUseExisting(out isNewTransaction);
            }

            public ISqTransaction BeginTransaction(IsolationLevel isolationLevel)
            {
                return this.target.BeginTransaction(isolationLevel);
            }

            public ISqTransaction BeginTransactionOrUseExisting(IsolationLevel isolationLevel, out bool isNewTransaction)
            {
                return this.target.BeginTransactionOrUseExisting(isolationLevel, out isNewTransaction);
            }

            /// <summary>
            /// Forwards the query, seed, aggregator and token unchanged, and returns the wrapped
            /// database's aggregate.
            /// </summary>
            public Task<TAgg> Query<TAgg>(IExprQuery query, TAgg seed, Func<TAgg, ISqDataRecordReader, TAgg> aggregator, CancellationToken cancellationToken = default)
            {
                return this.target.Query<TAgg>(query, seed, aggregator, cancellationToken);
            }

            public Task<TAgg> Query<TAgg>(IExprQuery query, TAgg seed, Func<TAgg, ISqDataRecordReader, Task<TAgg>> aggregator, CancellationToken cancellationToken = default)
            {
                return this.target.Query<TAgg>(query, seed, aggregator, cancellationToken);
            }

            /// <summary>
            /// Scalar reads go straight through. A read-only context can still run a SELECT that
            /// returns a single value.
            /// </summary>
            public Task<object> QueryScalar(IExprQuery query, CancellationToken cancellationToken = default)
            {
                return this.target.QueryScalar(query, cancellationToken);
            }

            /// <summary>
            /// The statement is dropped: a completed task is returned, nothing is sent to the
            /// server, and no error is raised. Callers cannot tell that the write was skipped.
            /// </summary>
            public Task Exec(IExprExec statement, CancellationToken cancellationToken = default)
            {
                return Task.CompletedTask;
            }

            /// <summary>
            /// Same as Exec: every statement, whatever its kind, is dropped with a completed task.
            /// </summary>
            public Task Statement(IStatement statement, CancellationToken cancellationToken = default)
            {
                return Task.CompletedTask;
            }

            /// <summary>
            /// The async transaction calls forward both the transaction and the flag that says
            /// whether it is new.
            /// </summary>
            public ValueTask<(ISqTransaction transaction, bool isNewTransaction)> BeginTransactionOrUseExistingAsync()
            {
                return this.target.BeginTransactionOrUseExistingAsync();
            }

            public ValueTask<(ISqTransaction transaction, bool isNewTransaction)> BeginTransactionOrUseExistingAsync(IsolationLevel isolationLevel)
            {
                return this.target.BeginTransactionOrUseExistingAsync(isolationLevel);
            }

            public ValueTask<ISqTransaction> BeginTransactionAsync()
            {
                return this.target.BeginTransactionAsync();
            }

            public ValueTask<ISqTransaction> BeginTransactionAsync(IsolationLevel isolationLevel)
            {
                return this.target.BeginTransactionAsync(isolationLevel);
            }

            /// <summary>
            /// Streams the rows lazily from the wrapped database. Nothing runs until the result is
            /// enumerated.
            /// </summary>
            public IAsyncEnumerable<ISqDataRecordReader> Query(IExprQuery query, CancellationToken cancellationToken = default)
            {
                return this.target.Query(query, cancellationToken);
            }

            /// <summary>
            /// Reading table metadata is allowed, since it does not change the database.
            /// </summary>
            public Task<IReadOnlyList<SqTable>> GetTables(CancellationToken cancellationToken = default)
            {
                return this.target.GetTables(cancellationToken);
            }

            /// <summary>
            /// Async disposal is passed through in the same way as Dispose.
            /// </summary>
            public ValueTask DisposeAsync()
            {
                return this.target.DisposeAsync();
            }
        }
    }
}
