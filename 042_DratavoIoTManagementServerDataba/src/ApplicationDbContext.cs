/*
 * Entity Framework Core context for the management server's SQL database. It exposes each table
 * and view as a DbSet and maps each one through a configuration class applied in OnModelCreating,
 * with "dbo" as the default schema. A read-only flag fixed at construction makes both SaveChanges
 * overrides return 0 without writing. The same flag wraps the SqExpress database built by
 * CreateSqDatabase so that its Exec and Statement calls do nothing. BeginTransaction keeps the
 * last transaction it opened, so later calls can hand back a nested proxy over it instead of
 * starting another. EF commands and SqExpress commands share one command timeout, which is 60
 * seconds unless the constructor is given another.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.Configurations;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.Reports;
using System.Linq.Expressions;
using Dratavo.IoT.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.DeviceFiles;
using Dratavo.IoT.ManagementServer.DataStructures.Views;
using Dratavo.IoT.ManagementServer.DataStructures.CloudLink;
using Dratavo.IoT.ManagementServer.DataStructures.SavedSearches;
using Dratavo.IoT.ManagementServer.DataStructures.FirmwareFiles;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.IoT.ManagementServer.Database
{
    /// <summary>
    /// Both EF change tracking and SqExpress queries run through this context. SqExpress commands
    /// use the connection and transaction that DatabaseConnectionHelper reports for this context's
    /// Database, so the two kinds of access can share one database transaction.
    /// </summary>
    public class ApplicationDbContext : DbContext
    {
        /// <summary>
        /// Set once in the constructor. SaveChanges, SaveChangesAsync and CreateSqDatabase check it
        /// each time they run, so one instance behaves the same way for its whole life.
        /// </summary>
        private volatile bool isReadOnly;
        /// <summary>
        /// Fallback timeout in seconds. It applies when the constructor gets no timeout, and in the
        /// SqExpress command factory when Database.GetCommandTimeout() returns null.
        /// </summary>
        private const int defaultCommandTimeoutInSec = 60;
        /// <summary>
        /// Proxy for the most recent outermost transaction opened by BeginTransaction. Nothing in
        /// this class clears it; the nesting check in BeginTransaction looks only at whether its
        /// Transaction property is non-null.
        /// </summary>
        private IDbContextManagedTransactionProxy currentTransaction;

        /// <summary>
        /// isReadOnly selects the no-write behaviour for the instance's whole life. A null
        /// commandTimeoutSeconds means the 60-second default is used.
        /// </summary>
        public ApplicationDbContext(DbContextOptions contextOptions, bool isReadOnly, int? commandTimeoutSeconds = default)
            : base(contextOptions)
        {
            this.isReadOnly = isReadOnly;
            // Sets the timeout EF uses for commands this context executes; for example, null gives
            // 60 and 120 gives 120. The SqExpress command factory later reads the same value back
            // through GetCommandTimeout, so one setting covers both paths.
            Database?.SetCommandTimeout(commandTimeoutSeconds ?? defaultCommandTimeoutInSec);
        }

        #region Tables
        #region Database tables
        /// <summary>
        /// The null! initializer only silences nullable warnings: DbContext discovers DbSet
        /// properties and assigns them when the context is constructed. Each set's table mapping
        /// comes from the matching configuration applied in OnModelCreating. The properties are
        /// virtual, so a subclass can override them.
        /// </summary>
        public virtual DbSet<ApplicationConfig> ApplicationConfigs { get; set; } = null!;

        public virtual DbSet<UserPreferences> UserPreferences { get; set; } = null!;

        public virtual DbSet<ProtocolDefinition> ProtocolDefinitions { get; set; } = null!;

        public virtual DbSet<ProtocolAdapter> ProtocolAdapters { get; set; } = null!;

        public virtual DbSet<ProtocolInstance> ProtocolInstances { get; set; } = null!;

        public virtual DbSet<DeviceType> DeviceTypes { get; set; } = null!;

        public virtual DbSet<Device> Devices { get; set; } = null!;

        public virtual DbSet<DeviceGroup> DeviceGroups { get; set; } = null!;

        public virtual DbSet<DeviceGroupClosure> DeviceGroupClosure { get; set; } = null!;

        public virtual DbSet<DeviceStatusFlagHistory> DeviceStatusFlagHistories { get; set; } = null!;

        public virtual DbSet<DeviceTypeClosure> DeviceTypeClosure { get; set; } = null!;

        public virtual DbSet<DeviceToApiDeviceId> DeviceToApiDeviceIds { get; set; } = null!;

        public virtual DbSet<OauthInfo> OauthInfo { get; set; } = null!;

        public virtual DbSet<EmailTemplate> EmailTemplates { get; set; } = null!;

        public virtual DbSet<SMSTemplate> SMSTemplates { get; set; } = null!;

        public virtual DbSet<DeviceInDeviceGroup> DeviceInDeviceGroups { get; set; } = null!;

        public virtual DbSet<ProtocolToProtocolAdapter> ProtocolToProtocolAdapters { get; set; } = null!;

        public virtual DbSet<ProtocolToDeviceType> ProtocolToDeviceType { get; set; } = null!;

        public virtual DbSet<Rule> Rules { get; set; } = null!;

        public virtual DbSet<RuleTypeEnumDetails> RuleTypeEnumDetails { get; set; } = null!;

        public virtual DbSet<DeviceNote> DeviceNotes { get; set; } = null!;

        public virtual DbSet<ApiClient> ApiClients { get; set; } = null!;

        public virtual DbSet<ApiRefreshToken> ApiRefreshTokens { get; set; } = null!;

        public virtual DbSet<GroupNote> GroupNotes { get; set; } = null!;

        public virtual DbSet<Setting> Settings { get; set; } = null!;

        public virtual DbSet<SavedReportQuery> SavedReportQuerys { get; set; } = null!;

        public virtual DbSet<SavedReportQueryColumn> SavedReportQueryColumns { get; set; } = null!;

        public virtual DbSet<SavedReportQueryToDeviceIds> SavedReportQueryToDeviceIds { get; set; } = null!;

        public virtual DbSet<SavedReportQueryToGroupIds> SavedReportQueryToGroupIds { get; set; } = null!;

        public virtual DbSet<SavedReportQueryToDeviceTypeIds> SavedReportQueryToDeviceTypeIds { get; set; } = null!;

        public virtual DbSet<ActionConfiguration> ActionConfiguration { get; set; } = null!;

        public virtual DbSet<ActionConfigurationDeviceType> ActionConfigurationDeviceType { get; set; } = null!;

        public virtual DbSet<Permission> Permissions { get; set; } = null!;

        public virtual DbSet<SecurityRole> SecurityRoles { get; set; } = null!;

        public virtual DbSet<SecurityUser> SecurityUsers { get; set; } = null!;

        public virtual DbSet<SecurityGroup> SecurityGroups { get; set; } = null!;

        public virtual DbSet<SecurityUserRole> SecurityUserRoles { get; set; } = null!;

        public virtual DbSet<SecurityRoleGroup> SecurityRoleGroup { get; set; } = null!;

        public virtual DbSet<SecurityRoleDeviceGroup> SecurityRoleDeviceGroups { get; set; } = null!;

        public virtual DbSet<SecurityRoleDeviceType> SecurityRoleDeviceTypes { get; set; } = null!;

        public virtual DbSet<SecurityUserGroup> SecurityUserGroups { get; set; } = null!;

        public virtual DbSet<RolePermission> RolePermissions { get; set; } = null!;

        public virtual DbSet<LdapConnectionConfiguration> LdapConnectionConfigurations { get; set; } = null!;

        public virtual DbSet<LdapConfigurationAttribute> LdapConfigurationAttributes { get; set; } = null!;

        public virtual DbSet<License> Licenses { get; set; } = null!;

        public virtual DbSet<ProductInformation> ProductInformation { get; set; } = null!;

        public virtual DbSet<AutoEnrollmentSchedule> AutoEnrollmentSchedules { get; set; } = null!;

        public virtual DbSet<IdentitySettings> IdentitySettings { get; set; } = null!;

        public virtual DbSet<ReportSchedule> ReportSchedule { get; set; } = null!;

        public virtual DbSet<AutoNameIncrementer> AutoNameIncrementers { get; set; } = null!;

        public virtual DbSet<ConnectCertificate> ConnectCertificates { get; set; } = null!;

        public virtual DbSet<CertificateAuthorityTemplate> CertificateAuthorityTemplates { get; set; } = null!;

        public virtual DbSet<CertificateTemplate> CertificateTemplates { get; set; } = null!;

        public virtual DbSet<Certificate> Certificates { get; set; } = null!;

        public virtual DbSet<DeviceToCertificate> DeviceToCertificates { get; set; } = null!;

        public virtual DbSet<DataFromDevice> DataFromDevice { get; set; } = null!;

        public virtual DbSet<DeviceImage> DeviceImages { get; set; } = null!;

        public virtual DbSet<Canvas> Canvases { get; set; } = null!;

        public virtual DbSet<CanvasDeviceGroup> CanvasDeviceGroups { get; set; } = null!;

        public virtual DbSet<SmsLimitInfo> SmsLimitInfoes { get; set; } = null!;

        public virtual DbSet<RegistryServiceFetches> RegistryServiceFetches { get; set; } = null!;

        public virtual DbSet<FeatureToggle> FeatureToggles { get; set; } = null!;

        public virtual DbSet<PropertyBasedGroupMaping> PropertyBasedGroupMappings { get; set; } = null!;

        public virtual DbSet<DeviceTypeInGroupMapping> DeviceTypesInGroupMappings { get; set; } = null!;

        public virtual DbSet<GroupMappingsCustomAttribute> GroupMappingCustomAttributes { get; set; } = null!;

        public virtual DbSet<InventoryDevice> InventoryDevices { get; set; } = null!;

        public virtual DbSet<DataEncryptionKey> DataEncryptionKeys { get; set; } = null!;

        public virtual DbSet<StoredProperty> StoredProperties { get; set; } = null!;

        public virtual DbSet<StoredPropertyDeviceGroupValue> StoredPropertyDeviceGroupValues { get; set; } = null!;

        public virtual DbSet<StoredPropertyDeviceGroupAttribute> StoredPropertyDeviceGroupAttributes { get; set; } = null!;

        public virtual DbSet<InventoryReport> InventoryReports { get; set; } = null!;

        public virtual DbSet<InventoryReportWarning> InventoryReportWarnings { get; set; } = null!;

        public virtual DbSet<InventoryReportDevice> InventoryReportDevices { get; set; } = null!;

        public virtual DbSet<InventoryReportProtocolAdapterConfig> InventoryReportProtocolAdapterConfigs { get; set; } = null!;

        public virtual DbSet<ClusterManagementServer> ClusterManagementServers { get; set; } = null!;

        public virtual DbSet<ClusterManagementServerBoss> ClusterManagementServerBoss { get; set; } = null!;

        public virtual DbSet<ClusterManagementServerConnectedPa> ClusterManagementServerConnectedPas { get; set; } = null!;

        public virtual DbSet<ClusterComponentHealthState> ClusterComponentsHealthState { get; set; } = null!;
        /// <summary>
        /// Declared with no blank line before it, but it is an ordinary table set like the others.
        /// It is mapped by ClusterComponentCertificateDataConfig in OnModelCreating.
        /// </summary>
        public virtual DbSet<ClusterComponentCertificateData> ClusterComponentsHealthCertificatesData { get; set; } = null!;

        public virtual DbSet<SlackMessageTemplate> SlackMessageTemplates { get; set; } = null!;

        public virtual DbSet<MacrosNumCounterRange> MacroCounterRanges { get; set; } = null!;

        #endregion Database tables

        #region Database Views
        /// <summary>
        /// These sets are queried through the same DbSet API as the tables. Their mapping comes
        /// from the View...Config classes applied near the end of the Configurations region in
        /// OnModelCreating.
        /// </summary>
        public virtual DbSet<ViewRuleActionConfiguration> ViewRuleActionConfigurations { get; set; } = null!;

        public virtual DbSet<ViewRuleFileToken> ViewRuleFileTokens { get; set; } = null!;

        public virtual DbSet<ViewActionConfigurationFileTokens> ViewActionConfigurationFileTokens { get; set; } = null!;

        public virtual DbSet<ViewRuleCertTemplate> ViewRuleCertTemplates { get; set; } = null!;

        public virtual DbSet<ViewSecurityUserEffectiveSecurityRole> ViewSecurityUserEffectiveSecurityRoles { get; set; } = null!;
        #endregion Database Views

        /// <summary>
        /// These sets sit outside the Database tables and Database Views regions. Each one still
        /// has its configuration applied in OnModelCreating.
        /// </summary>
        public virtual DbSet<ApiClientPermission> ApiClientPermissions { get; set; } = null!;

        public virtual DbSet<CloudLinkAgent> CloudLinkAgents { get; set; } = null!;

        public virtual DbSet<CloudLinkAgentCertificate> CloudLinkAgentCertificates { get; set; } = null!;

        public virtual DbSet<CertificateHistory> CertificateHistories { get; set; } = null!;

        /// <summary>
        /// The property name differs from its entity type. The mapping is supplied by
        /// CertificateHistoryDbViewConfig.
        /// </summary>
        public virtual DbSet<CertificateHistoryDbView> CertificateAndHistoryViews { get; set; } = null!;

        public virtual DbSet<GraphApiClient> GraphApiClients { get; set; } = null!;

        public virtual DbSet<SavedSearch> SavedSearches { get; set; } = null!;

        public virtual DbSet<StoredPropertyDeviceType> StoredPropertyDeviceTypes { get; set; } = null!;

        public virtual DbSet<FirmwareFile> FirmwareFiles { get; set; } = null!;

        public virtual DbSet<FirmwareFileToDeviceType> FirmwareFileToDeviceTypes { get; set; } = null!;

        public virtual DbSet<FirmwareFileToModel> FirmwareFileToModels { get; set; } = null!;

        /// <summary>
        /// The activity tracking sets are configured together in their own region at the end of
        /// OnModelCreating.
        /// </summary>
        public virtual DbSet<ActivityInitiatorEntity> ActivityInitiators { get; set; } = null!;
        public virtual DbSet<ActivityEntity> Activities { get; set; } = null!;
        public virtual DbSet<ActivityActionEntity> ActivityActions { get; set; } = null!;
        public virtual DbSet<ActivityTargetEntity> ActivityTargets { get; set; } = null!;
        public virtual DbSet<ActivityExecutionEntity> ActivityExecutions { get; set; } = null!;
        public virtual DbSet<ActivityArtefactEntity> ActivityArtefacts { get; set; } = null!;
        /// <summary>
        /// Configured by ScheduledForDeleteItemsConfig, the last configuration applied in
        /// OnModelCreating.
        /// </summary>
        public virtual DbSet<ScheduledDeleteItem> ScheduledDeleteItems { get; set; } = null!;

        /// <summary>
        /// With no stored transaction, this opens a real database transaction, stores its proxy and
        /// returns it. Trace: the first call opens transaction T and returns proxy P. A second call
        /// with allowToBeNested true, while P.Transaction is non-null, returns a
        /// DbContextNestedTransactionProxy over T and opens nothing new. With allowToBeNested
        /// false, a new database transaction is always requested and its proxy replaces the stored
        /// one.
        /// </summary>
        public virtual IDbContextTransactionProxy BeginTransaction(bool allowToBeNested = true)
        {
            // Read once into a local, so the null check and the wrapping in the nested proxy use
            // the same object.
            var currentTransactionTransaction = currentTransaction?.Transaction;

            if (currentTransactionTransaction != null && allowToBeNested == true)
            {
                // The nested proxy wraps the existing transaction, and the stored proxy is left
                // unchanged. Only the outer proxy returned earlier is held in currentTransaction.
                return new DbContextNestedTransactionProxy(currentTransactionTransaction);
            }

            // EF Core's relational BeginTransaction starts a transaction on this context's
            // connection. That transaction is the one the SqExpress command factory later picks up
            // through DatabaseConnectionHelper.Transaction.
            var transaction = Database.BeginTransaction();
            // Overwrites any earlier proxy, including one still in use when allowToBeNested was
            // false. Later nesting checks then refer to this new transaction.
            currentTransaction = new DbContextTransactionProxy(transaction);

            return currentTransaction;
        }

        /// <summary>
        /// Forwards to ContextExtensions.DeleteWhere, passing this context and the predicate
        /// unchanged. Being virtual, a subclass can override it.
        /// </summary>
        public virtual void DeleteWhere<T>(Expression<Func<T, bool>> filter) where T : class
            => ContextExtensions.DeleteWhere<T>(this, filter);

        /// <summary>
        /// Async counterpart that forwards to ContextExtensions.DeleteWhereAsync and returns its
        /// task without awaiting it.
        /// </summary>
        public virtual Task DeleteWhereAsync<T>(Expression<Func<T, bool>> filter) where T : class
            => ContextExtensions.DeleteWhereAsync<T>(this, filter);

        /// <summary>
        /// The expression maps each T to a TKey rather than to a bool. It is passed through
        /// unchanged, together with asc and count, to ContextExtensions.BatchDelete.
        /// </summary>
        public virtual void BatchDelete<T,TKey>(Expression<Func<T, TKey>> filter, bool asc, int count) where T : class
            => ContextExtensions.BatchDelete<T, TKey>(this, filter, asc, count);
        #endregion Additional

        #region Custom

        /// <summary>
        /// In read-only mode it returns 0 and never calls base.SaveChanges. Tracked entities
        /// therefore stay Added, Modified or Deleted in the change tracker, and nothing reaches the
        /// database.
        /// </summary>
        public override int SaveChanges()
        {
            if (isReadOnly)
            {
                return 0;
            }

            // Outside read-only mode, base.SaveChanges writes the pending changes and returns the
            // number of state entries written.
            return base.SaveChanges();
        }

        /// <summary>
        /// Same read-only rule as SaveChanges: it returns 0 at once without touching the database
        /// or the change tracker.
        /// </summary>
        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            if (isReadOnly)
            {
                return 0;
            }

            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            return await base.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
        #endregion Custom

        /// <summary>
        /// Builds a SqExpress database that emits T-SQL through TSqlExporter.Default and runs
        /// commands on this context's connection. Each command is built by the factory below, so it
        /// takes the transaction and timeout in force at that moment. In read-only mode the result
        /// is wrapped so that writes are dropped.
        /// </summary>
        public virtual SqExpress.DataAccess.ISqDatabase CreateSqDatabase()
        {
            // The connection from DatabaseConnectionHelper is cast to DbConnection because
            // SqDatabase is created with DbConnection as its connection type.
            SqExpress.DataAccess.ISqDatabase res = new SqExpress.DataAccess.SqDatabase<System.Data.Common.DbConnection>(
                conn: (System.Data.Common.DbConnection)DatabaseConnectionHelper.Connection(this.Database),
                commandFactory: (conn, sql) =>
                {
                    // The factory ignores its conn argument and fetches the connection again from
                    // this context's Database, so every command is created on the connection the
                    // context reports at that time.
                    var dbCommand = DatabaseConnectionHelper.Connection(this.Database).CreateCommand();
                    dbCommand.CommandText = sql;
                    // The transaction is looked up per command, not captured once. A transaction
                    // begun through BeginTransaction after CreateSqDatabase returns still applies
                    // to commands built later.
                    dbCommand.Transaction = DatabaseConnectionHelper.Transaction(this.Database);
                    // Uses the context's current command timeout and falls back to 60 when none is
                    // set; for example, a context built with 30 gives every SqExpress command a
                    // 30-second timeout.
                    dbCommand.CommandTimeout = Database.GetCommandTimeout() ?? defaultCommandTimeoutInSec;
                    return dbCommand;
                }, exporter: SqExpress.SqlExport.TSqlExporter.Default
            );

            // Wrapping happens last, so the read-only wrapper forwards to the fully configured
            // SqDatabase. Callers receive the ISqDatabase interface either way.
            if (isReadOnly) res = new ReadOnlySqDatabase(res);

            return res;
        }

        /// <summary>
        /// Decorator over another ISqDatabase. Queries, scalar queries, table metadata,
        /// transactions and disposal all pass straight through. Only Exec and Statement are
        /// replaced with no-ops, so a read-only context can still read and open transactions.
        /// </summary>
        private class ReadOnlySqDatabase : SqExpress.DataAccess.ISqDatabase
        {
            /// <summary>
            /// The wrapped database that receives every forwarded call, including Dispose and
            /// DisposeAsync.
            /// </summary>
            private readonly SqExpress.DataAccess.ISqDatabase target;

            /// <summary>
            /// The target passed in here handles every call except Exec and Statement.
            /// </summary>
            public ReadOnlySqDatabase(SqExpress.DataAccess.ISqDatabase target)
            {
                this.target = target;
            }

            /// <summary>
            /// Disposal passes through, so disposing the wrapper also disposes the SqDatabase it
            /// wraps.
            /// </summary>
            public void Dispose()
                => target.Dispose();

            /// <summary>
            /// Transactions still open on the target in read-only mode; only the writes issued
            /// through Exec and Statement are dropped.
            /// </summary>
            public SqExpress.DataAccess.ISqTransaction BeginTransaction()
                => target.BeginTransaction();

            /// <summary>
            /// Forwards unchanged, including the out flag that tells the caller whether a new
            /// transaction was started or an existing one is reused.
            /// </summary>
            public SqExpress.DataAccess.ISqTransaction BeginTransactionOrUseExisting(out bool isNewTransaction)
                =>target.BeginTransactionOrUseExisting(out isNewTransaction);

            public SqExpress.DataAccess.ISqTransaction BeginTransaction(System.Data.IsolationLevel isolationLevel)
                => target.BeginTransaction(isolationLevel);

            public SqExpress.DataAccess.ISqTransaction BeginTransactionOrUseExisting(System.Data.IsolationLevel isolationLevel,
                out bool isNewTransaction) =>
                target.BeginTransactionOrUseExisting(isolationLevel, out isNewTransaction);

            /// <summary>
            /// Forwards query execution; seed and aggregator are passed through, so the result is
            /// whatever the target's aggregation produces.
            /// </summary>
            public Task<TAgg> Query<TAgg>(SqExpress.IExprQuery query, TAgg seed, Func<TAgg, SqExpress.ISqDataRecordReader, TAgg> aggregator,
                System.Threading.CancellationToken cancellationToken = default)
                => target.Query(query, seed, aggregator, cancellationToken);

            /// <summary>
            /// Overload for an aggregator that returns a Task; it forwards the same way as the
            /// synchronous-aggregator version.
            /// </summary>
            public Task<TAgg> Query<TAgg>(SqExpress.IExprQuery query, TAgg seed,
                Func<TAgg, SqExpress.ISqDataRecordReader, Task<TAgg>> aggregator,
                System.Threading.CancellationToken cancellationToken = default)
                => target.Query(query, seed, aggregator, cancellationToken);

            /// <summary>
            /// Scalar reads are forwarded unchanged in read-only mode.
            /// </summary>
            public Task<object> QueryScalar(SqExpress.IExprQuery query, System.Threading.CancellationToken cancellationToken = default)
                => target.QueryScalar(query, cancellationToken);

            /// <summary>
            /// Returns an already completed task without sending anything to the database and
            /// without raising an error. Callers therefore see success even though no change was
            /// made.
            /// </summary>
            public Task Exec(SqExpress.IExprExec statement, System.Threading.CancellationToken cancellationToken = default)
                => Task.CompletedTask;

            /// <summary>
            /// Same no-op rule as Exec: nothing is executed and the task completes at once.
            /// </summary>
            public Task Statement(SqExpress.StatementSyntax.IStatement statement, System.Threading.CancellationToken cancellationToken = default)
                => Task.CompletedTask;

            /// <summary>
            /// The async transaction methods forward just like their synchronous counterparts.
            /// </summary>
            public ValueTask<(SqExpress.DataAccess.ISqTransaction, bool)> BeginTransactionOrUseExistingAsync()
                => target.BeginTransactionOrUseExistingAsync();

            public ValueTask<(SqExpress.DataAccess.ISqTransaction, bool)> BeginTransactionOrUseExistingAsync(System.Data.IsolationLevel isolationLevel)
                => target.BeginTransactionOrUseExistingAsync(isolationLevel);

            public ValueTask<SqExpress.DataAccess.ISqTransaction> BeginTransactionAsync()
                => target.BeginTransactionAsync();

            public ValueTask<SqExpress.DataAccess.ISqTransaction> BeginTransactionAsync(System.Data.IsolationLevel isolationLevel)
                => target.BeginTransactionAsync(isolationLevel);

            /// <summary>
            /// Streaming query forwarded as the target's async enumerable, with each row read from
            /// the target.
            /// </summary>
            public IAsyncEnumerable<SqExpress.ISqDataRecordReader> Query(SqExpress.IExprQuery query, System.Threading.CancellationToken cancellationToken = default)
                =>target.Query(query, cancellationToken);

            /// <summary>
            /// Table metadata is read through the target unchanged.
            /// </summary>
            public Task<IReadOnlyList<SqExpress.DbMetadata.SqTable>> GetTables(System.Threading.CancellationToken cancellationToken = default)
                => target.GetTables(cancellationToken);

            /// <summary>
            /// Async disposal forwards to the target, matching the synchronous Dispose.
            /// </summary>
            public System.Threading.Tasks.ValueTask DisposeAsync()
                => target.DisposeAsync();
        }

        /// <summary>
        /// Applies each entity's mapping configuration after setting the default schema. An entity
        /// type exposed as a DbSet above but with no configuration applied here would be mapped by
        /// EF's conventions only.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Tables and views whose configuration names no schema are placed in "dbo".
            modelBuilder.HasDefaultSchema("dbo");

            #region Configurations
            modelBuilder.ApplyConfiguration(new ActionConfigurationConfig());
            modelBuilder.ApplyConfiguration(new ApiClientConfig());
            modelBuilder.ApplyConfiguration(new ApiClientPermissionConfig());
            modelBuilder.ApplyConfiguration(new ApiRefreshTokenConfig());
            modelBuilder.ApplyConfiguration(new ApplicationConfigConfig());
            modelBuilder.ApplyConfiguration(new AutoEnrollmentScheduleConfig());
            modelBuilder.ApplyConfiguration(new AutoNameIncrementerConfig());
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
            modelBuilder.ApplyConfiguration(new OauthInfoConfig());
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
            modelBuilder.ApplyConfiguration(new SettingConfig());
            modelBuilder.ApplyConfiguration(new SlackMessageTemplateConfig());
            modelBuilder.ApplyConfiguration(new SmsLimitInfoConfig());
            modelBuilder.ApplyConfiguration(new SMSTemplateConfig());
            modelBuilder.ApplyConfiguration(new StoredPropertyConfig());
            modelBuilder.ApplyConfiguration(new StoredPropertyDeviceGroupAttributeConfig());
            modelBuilder.ApplyConfiguration(new StoredPropertyDeviceGroupValuesConfig());
            modelBuilder.ApplyConfiguration(new UserPreferencesConfig());
            // Configurations for the DbSets in the Database Views region.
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
            #endregion Configurations

            #region Activity Tracking Configurations
            // Activity tracking configurations are grouped in their own region. They are applied
            // after all the general configurations.
            modelBuilder.ApplyConfiguration(new ActivityInitiatorConfig());
            modelBuilder.ApplyConfiguration(new ActivityEntityConfig());
            modelBuilder.ApplyConfiguration(new ActivityActionConfig());
            modelBuilder.ApplyConfiguration(new ActivityTargetConfig());
            modelBuilder.ApplyConfiguration(new ActivityExecutionConfig());
            modelBuilder.ApplyConfiguration(new ActivityArtefactConfig());
            #endregion Activity Tracking Configurations

            // Applied last, outside both regions.
            modelBuilder.ApplyConfiguration(new ScheduledForDeleteItemsConfig());
        }


    }
}
