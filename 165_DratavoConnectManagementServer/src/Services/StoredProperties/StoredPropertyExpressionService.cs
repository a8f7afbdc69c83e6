/*
 * Keeps calculated stored properties up to date: device properties whose value comes from an
 * expression over other properties. InitAsync loads the expressions from the database into two
 * maps. One map links each calculated property id to its expression strategy and device type ids.
 * The other links each calculated property to the property ids its expression reads. Change events
 * from the device cache, group values and group membership look up the calculated properties that
 * read the changed property and enqueue work on a deduplicating queue, whose handler
 * SetPropertiesAsync evaluates, writes device state, runs rules and applies group mappings. Upsert
 * and delete change both maps under a write lock, while queries and event handlers take read
 * scopes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Serilog;
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.QueryBuilders.RecordSetter;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.DataStructures;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Expressions;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties;

/// <summary>
/// Disposal removes every event subscription before the queue is disposed, then cancels the token
/// used while waiting for write scopes.
/// </summary>
public class StoredPropertyExpressionService : IStoredPropertyExpressionService, IAsyncDisposable
{
    #region Constants

    /// <summary>
    /// Capacity handed to the update queue; when TryEnqueue fails, callers only log the
    /// EnqueueResult and the work is not retried.
    /// </summary>
    private const int MaxUpdatePropertyQueueSize = 100000;

    /// <summary>
    /// Limit per device type, counted over properties assigned to the type itself or to any of its
    /// parent types; see GetRemainingNumberOfCalculatedPropertiesForDeviceTypeUnsafe.
    /// </summary>
    private const int MaxCalculatedPropertiesPerDeviceType = 20;
    
    #endregion

    #region Fields

    /// <summary>
    /// Logger context is the declaring type, resolved by reflection at type initialisation.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly IDeviceTypesDatabaseService deviceTypesDatabaseService;

    private readonly IDeviceTypesInMemoryService deviceTypesInMemoryService;
    
    private readonly IMacrosService macrosService;

    private readonly ICacheManagerDevice cacheManagerDevice;
    
    private readonly IStoredPropertyDeviceGroupValueService groupValueService;
    
    private readonly IRulesService2 rulesService;
    
    private readonly IGroupMappingsService groupMappingsService;

    private readonly IDeviceGroupService deviceGroupService;
    
    /// <summary>
    /// Queued recomputation work; the comparer decides which pending items count as the same work,
    /// and the event handlers pass DeviceQueueMerger to combine such items.
    /// </summary>
    private readonly AsyncBroadcastQueue<QueueItem> updatePropertyQueue;

    /// <summary>
    /// Wait limit used for both the read scopes and the write scopes of stateAsyncLock.
    /// </summary>
    private readonly TimeSpan storageLockTimeout = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Cancelled in DisposeAsync so that pending write-scope waits in init, upsert and delete stop.
    /// </summary>
    private readonly CancellationTokenSource serviceCancellationTokenSource = new();

    /// <summary>
    /// Guards both maps below; methods ending in Unsafe expect the caller to already hold the write
    /// scope.
    /// </summary>
    private readonly ReaderAsyncWriterLock stateAsyncLock = new();
    
    /// <summary>
    /// Key is the calculated property id; the value holds its strategy and the device type ids it
    /// is assigned to, which may be null or empty.
    /// </summary>
    private readonly Dictionary<string, (IExpressionStrategy, IReadOnlyList<int>?)> calculatedProperties = new();
    
    /// <summary>
    /// Key is a calculated property id and values are the property ids its expression reads;
    /// TryGetKeys answers the reverse question of which calculated properties read a given
    /// property.
    /// </summary>
    private readonly BiMappingDictionary<string, string> calculatedPropertiesDependantProperties = new();
    #endregion
    
    public StoredPropertyExpressionService(
        IDeviceTypesDatabaseService deviceTypesDatabaseService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        IMacrosService macrosService,
        ICacheManagerDevice cacheManagerDevice,
        IStoredPropertyDeviceGroupValueService groupValueService,
        IRulesService2 rulesService,
        IGroupMappingsService groupMappingsService,
        IDeviceGroupService deviceGroupService)
    {
        this.deviceTypesDatabaseService = deviceTypesDatabaseService;
        this.deviceTypesInMemoryService = deviceTypesInMemoryService;
        this.macrosService = macrosService;
        this.cacheManagerDevice = cacheManagerDevice;
        this.groupValueService = groupValueService;
        this.rulesService = rulesService;
        this.groupMappingsService = groupMappingsService;
        this.deviceGroupService = deviceGroupService;

        // The equality comparer is required here so that device-level items for one property can
        // be matched and merged while they wait.
        this.updatePropertyQueue = new AsyncBroadcastQueue<QueueItem>(
            StoredPropertyExpressionService.MaxUpdatePropertyQueueSize,
            new QueueItemEqualityComparer());
        // Each dequeued item is processed by SetPropertiesAsync.
        this.updatePropertyQueue.OnNextItem += this.SetPropertiesAsync;

        // These handlers run on the raising thread and take read scopes, so they wait while init,
        // upsert or delete hold the write scope.
        this.cacheManagerDevice.OnDevicePropertyDirtyChanged += this.HandleDevicePropertyChange;
        this.groupValueService.OnGroupPropertyValueChanged += this.HandleDeviceGroupPropertyChange;
        this.deviceGroupService.OnDeviceGroupChanged += this.HandleDeviceGroupChange;
    }
    
    /// <summary>
    /// Unsubscribing comes first so no handler can enqueue into the queue after it has been
    /// disposed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        this.updatePropertyQueue.OnNextItem -= this.SetPropertiesAsync;
        
        this.cacheManagerDevice.OnDevicePropertyDirtyChanged -= this.HandleDevicePropertyChange;
        this.groupValueService.OnGroupPropertyValueChanged -= this.HandleDeviceGroupPropertyChange;
        this.deviceGroupService.OnDeviceGroupChanged -= this.HandleDeviceGroupChange;
        
        await this.updatePropertyQueue.DisposeAsync();
        await this.serviceCancellationTokenSource.CancelAsync();
    }
    
    /// <summary>
    /// Rebuilds both maps from the database under the write scope; any exception, lock timeout
    /// included, is logged and swallowed, so the maps keep whatever was added before the failure.
    /// </summary>
    public async ValueTask InitAsync(ApplicationDbContext databaseContext)
    {
        try
        {
            await using var lease = await this.stateAsyncLock.EnterWriteScopeAsync(
                this.storageLockTimeout,
                this.serviceCancellationTokenSource.Token);
            
            // Clearing first lets a repeated call succeed, since the Add calls below throw on keys
            // that already exist.
            this.calculatedPropertiesDependantProperties.Clear();
            this.calculatedProperties.Clear();

            // Only stored properties that have at least one row in StoredPropertyExpressions are
            // loaded.
            var storedProperties = await databaseContext.StoredProperties
                .Where(sp => databaseContext.StoredPropertyExpressions.Any(e => e.StoredPropertyId == sp.Id)).ToListAsync();
            
            // Device types referenced by the stored properties are resolved through the in-memory
            // device type service.
            foreach (var storedProperty in await this.deviceTypesDatabaseService.DeserializeStoredPropertiesAsync(
                         databaseContext,
                         storedProperties,
                         (tId) =>
                             this.deviceTypesInMemoryService.FindById(tId, true)))
            {
                // Entries that are not device properties defined by an expression are skipped and
                // never become calculated properties.
                if (storedProperty.IsDeviceProperty(out var deviceProperty)
                    && deviceProperty.IsViaExpression(out var deviceExpressionProperty))
                {
                    var expressionStrategy = FromView(
                        storedProperty.DefaultValue,
                        deviceExpressionProperty,
                        storedProperty.Type);
                    
                    // Add throws on a duplicate property id, which the catch turns into a logged
                    // failure that stops the rest of the load.
                    this.calculatedProperties.Add(storedProperty.PropertyId, (expressionStrategy, storedProperty.DeviceTypeIds));
                    // Every property the expression reads is recorded, so a change to any of them
                    // triggers recomputation of this property.
                    foreach (var propertyId in expressionStrategy.GetPropertyIds())
                    {
                        this.calculatedPropertiesDependantProperties.Add(storedProperty.PropertyId, propertyId);
                    }
                }
            }
        }
        catch (Exception)
        {
            StoredPropertyExpressionService.Log.Error("Could not initialize calculated stored property evaluation");
        }
    }

    /// <summary>
    /// Builds and serialises the strategy before locking, then, under the write scope, validates,
    /// merges the database row, replaces the in-memory entries and enqueues a recomputation over
    /// all devices of the assigned types.
    /// </summary>
    public async ValueTask UpsertStoredPropertyExpressionAsync(
        ApplicationDbContext databaseContext,
        StoredProperty storedProperty, 
        PropertyType propertyType,
        StoredPropertyDeviceTypeExprView exprView, 
        string? defaultValue,
        int userId)
    {
        // FromView throws on an unknown expression kind, before any lock is taken or data is
        // written.
        var newExpressionStrategy = this.FromView(
            defaultValue,
            exprView,
            propertyType);

        var expression = newExpressionStrategy.Serialize();
        
        var table = AllTables.GetStoredPropertyExpressions();
        await using var sqDatabase = databaseContext.CreateSqDatabase();

        // The write scope stays held across validation, the database merge and the map updates, so
        // concurrent upserts cannot validate against state that is about to change.
        await using var lease = await this.stateAsyncLock.EnterWriteScopeAsync(
            this.storageLockTimeout,
            this.serviceCancellationTokenSource.Token);

        // Both checks throw InvalidArgumentException before anything is written, so a rejected
        // expression changes neither the database nor the maps.
        this.ValidateExpressionDoesNotHaveRecursiveDependenciesUnsafe(storedProperty.PropertyId, newExpressionStrategy);
        // Every listed device type must have at least one free slot left.
        this.ValidateRemainingNumberOfCalculatedPropertiesForDeviceTypesUnsafe(exprView.DeviceTypeIds);
        
        // Merge keyed on StoredPropertyId: an existing row gets the new serialised expression,
        // otherwise a row is inserted.
        await SqQueryBuilder.MergeDataInto(table, [(storedProperty, expression)])
            .MapDataKeys(m => m.Set(m.Target.StoredPropertyId, m.Source.storedProperty.Id))
            .MapData(m => m.Set(m.Target.Expression, m.Source.expression))
            .WhenMatchedThenUpdate()
            .WhenNotMatchedByTargetThenInsert()
            .Done()
            .Exec(sqDatabase);
        
        var propertyId = storedProperty.PropertyId;
        // The indexer replaces an existing entry, unlike the Add used in InitAsync.
        this.calculatedProperties[propertyId] = (newExpressionStrategy, exprView.DeviceTypeIds);
        
        // remove and re-add new dependencies
        this.calculatedPropertiesDependantProperties.RemoveByKey(propertyId, out _);
        foreach (var dependantPropertyId in newExpressionStrategy.GetPropertyIds())
        {
            this.calculatedPropertiesDependantProperties.Add(propertyId, dependantPropertyId);
        }

        // No merger is passed, so this type-wide item is not combined with pending items; the
        // device type ids are handed over in ascending order.
        if (!this.updatePropertyQueue.TryEnqueue(
                new DeviceTypeQueueItem(propertyId, userId, newExpressionStrategy, exprView.DeviceTypeIds.Order().ToList()),
                out var result,
                null)
            && result != EnqueueResult.AddedNewItem)
        {
            // Do not fail the upsert operation as the new expression is already created.
            StoredPropertyExpressionService.Log.Error("Could not handle property update due to the issue: {EnqueueResult}", result);
        }
    }

    /// <summary>
    /// Only the in-memory state changes here; a null or empty list returns before the lock is
    /// taken.
    /// </summary>
    public async ValueTask DeleteStoredPropertyExpressionAsync(IReadOnlyList<string> propertyIds)
    {
        if (propertyIds is not { Count: > 0 }) return;

        await using var lease = await this.stateAsyncLock.EnterWriteScopeAsync(
            this.storageLockTimeout,
            this.serviceCancellationTokenSource.Token);

        foreach (var propertyId in propertyIds)
        {
            this.calculatedProperties.Remove(propertyId);
            // Drops the property's own list of read properties.
            this.calculatedPropertiesDependantProperties.RemoveByKey(propertyId, out _);
            // Also removes the id from other calculated properties' lists, so later changes to it
            // no longer trigger their recomputation.
            this.calculatedPropertiesDependantProperties.RemoveByValue(propertyId, out _);
        }
    }
    
    /// <summary>
    /// For each given calculated property, reports the property ids its expression reads; unknown
    /// ids and ones with no dependencies are left out, e.g. A reading B and C gives one entry A →
    /// [B, C].
    /// </summary>
    public List<PropertyDependencyView> GetDependentProperties(IEnumerable<string> propertyIds)
    {
        // Synchronous read scope; it waits for a writer up to storageLockTimeout.
        using var leaseScope = this.stateAsyncLock.EnterReadScope(this.storageLockTimeout);
        
        var resultPropertyIds = new List<PropertyDependencyView>();

        // When no ids are given, the dependencies of every calculated property are reported.
        foreach (var key in propertyIds ?? this.calculatedPropertiesDependantProperties.GetAllKeys())
        {
            if (!this.calculatedPropertiesDependantProperties.TryGetValue(key, out var dependencies) || dependencies.Count <= 0)
            {
                continue;
            }

            resultPropertyIds.Add(new PropertyDependencyView
            {
                PropertyId = key,
                DependentPropertyIds = dependencies
            });
        }

        return resultPropertyIds;
    }

    /// <summary>
    /// Returns the smallest free-slot count among the given types, e.g. types with 3 and 12 free
    /// slots give 3; null or empty input gives 0.
    /// </summary>
    public int GetRemainingNumberOfCalculatedProperties(IReadOnlyList<int>? deviceTypeIds)
    {
        if (deviceTypeIds is not { Count: > 0 }) return 0;

        using var leaseScope = this.stateAsyncLock.EnterReadScope(this.storageLockTimeout);
            
        return deviceTypeIds.Min(this.GetRemainingNumberOfCalculatedPropertiesForDeviceTypeUnsafe);
    }

    /// <summary>
    /// Reverse of GetDependentProperties: for each property id, lists the calculated properties
    /// that read it; null input reports every property read by any expression.
    /// </summary>
    public List<PropertyDependeeView> GetDependeeProperties(IEnumerable<string>? propertyIds)
    {
        using var leaseScope = this.stateAsyncLock.EnterReadScope(this.storageLockTimeout);
        
        var propertyIdsList = propertyIds ?? this.calculatedPropertiesDependantProperties.GetAllValues();
        var resultPropertyIds = new List<PropertyDependeeView>();

        foreach (var propertyId in propertyIdsList)
        {
            if (!this.calculatedPropertiesDependantProperties.TryGetKeys(propertyId, out var dependees) || dependees.Count <= 0)
            {
                continue;
            }

            resultPropertyIds.Add(new PropertyDependeeView
            {
                PropertyId = propertyId,
                DependeePropertyIds = dependees
            });
        }

        return resultPropertyIds;
    }

    #region Expression Evaluators
    
    /// <summary>
    /// For each changed device property, enqueues a single-device recomputation of every calculated
    /// property that reads it; the new value in the event is not used, since evaluation later
    /// receives only the device id.
    /// </summary>
    private void HandleDevicePropertyChange(IReadOnlyList<(int deviceId, string propertyId, string? value, int? userId)> changes)
    {
        using var leaseScope = this.stateAsyncLock.EnterReadScope(this.storageLockTimeout);
        
        foreach (var (deviceId, propertyId, _, userId) in changes)
        {
            // Properties that no expression reads are skipped.
            if (!this.calculatedPropertiesDependantProperties.TryGetKeys(propertyId, out var calculatedProperty)) continue;

            foreach (var calculatedPropertyId in calculatedProperty)
            {
                if (this.calculatedProperties.TryGetValue(calculatedPropertyId, out var calculatedPropertyStrategy))
                {
                    // With DeviceQueueMerger, a pending item for the same calculated property can
                    // absorb this device into a device collection item.
                    if (!this.updatePropertyQueue.TryEnqueue(
                            new DeviceQueueItem(calculatedPropertyId, userId, calculatedPropertyStrategy.Item1, deviceId),
                            out var result,
                            StoredPropertyExpressionService.DeviceQueueMerger)
                        && result != EnqueueResult.AddedNewItem)
                    {
                        StoredPropertyExpressionService.Log.Error(
                            "Could not handle device property update due to the issue: {EnqueueResult}",
                            result);
                    }
                }
                else
                {
                    // Reached when the dependency map names a calculated property that has no
                    // registered strategy.
                    StoredPropertyExpressionService.Log.Error(
                        "Could not find registered expression for the property: {CalculatedPropertyId}",
                        calculatedPropertyId);
                }
            }
        }
    }
    
    /// <summary>
    /// A group membership change is reported as a change of the synthetic group-name property with
    /// no value and no user, so expressions reading that id are recomputed for each affected
    /// device.
    /// </summary>
    private void HandleDeviceGroupChange(IEnumerable<int> deviceIds)
    {
        this.HandleDevicePropertyChange(deviceIds
            .Select(deviceId => (deviceId, "synthetic#group_name", (string?)null, (int?)null)).ToList());
    }
    
    /// <summary>
    /// Group property changes carry no device id, so each affected calculated property is
    /// recomputed across all device types it is assigned to.
    /// </summary>
    private void HandleDeviceGroupPropertyChange(IReadOnlyList<(string propertyId, int? userId)> changes)
    {
        using var leaseScope = this.stateAsyncLock.EnterReadScope(this.storageLockTimeout);
        
        foreach (var (propertyId, userId) in changes)
        {
            if (!this.calculatedPropertiesDependantProperties.TryGetKeys(propertyId, out var calculatedProperty)) continue;
            
            foreach (var calculatedPropertyId in calculatedProperty)
            {
                // Entries with a null or empty type list fall into the else branch and are logged
                // the same way as missing ones.
                if (this.calculatedProperties.TryGetValue(calculatedPropertyId, out var calculatedPropertyStrategy)
                    && calculatedPropertyStrategy.Item2 is { Count: > 0 })
                {
                    // The merger returns false for type-wide items, so it never combines them.
                    if(!this.updatePropertyQueue.TryEnqueue(
                           new DeviceTypeQueueItem(
                               calculatedPropertyId,
                               userId,
                               calculatedPropertyStrategy.Item1,
                               calculatedPropertyStrategy.Item2),
                           out var result,
                           StoredPropertyExpressionService.DeviceQueueMerger)
                       && result != EnqueueResult.AddedNewItem)
                    {
                        StoredPropertyExpressionService.Log.Error(
                            "Could not handle device group property update due to the issue: {EnqueueResult}",
                            result);
                    }
                }
                else
                {
                    StoredPropertyExpressionService.Log.Error(
                        "Could not find registered expression for the property: {CalculatedPropertyId}",
                        calculatedPropertyId);
                }
            }
        }
    }

    /// <summary>
    /// Resolves the target devices from the queue item, evaluates the expression for each, writes
    /// the result into the device cache, and then runs rules and group mappings once for all
    /// devices that changed.
    /// </summary>
    private async ValueTask SetPropertiesAsync(QueueItem queueItem)
    {
        IReadOnlyList<int>? deviceTypeIds = null;
        IReadOnlyCollection<int>? deviceIds = null;
        
        switch (queueItem)
        {
            case DeviceTypeQueueItem deviceTypeQueueItem:
                deviceTypeIds = deviceTypeQueueItem.DeviceTypeIds;
                break;
            case DeviceQueueItem deviceQueueItem:
                deviceIds = [deviceQueueItem.DeviceId];
                break;
            case DeviceCollectionQueueItem deviceCollectionQueueItem:
                deviceIds = deviceCollectionQueueItem.DeviceIds;
                break;
            default:
                // Thrown outside the try block, so it propagates to the queue instead of being
                // logged here.
                throw new ArgumentException($"Unknown queue item type: {queueItem.GetType().Name}", nameof(queueItem));
        }

        // Exactly one of the two targets must be set before evaluation can start.
        if (deviceIds is null && deviceTypeIds is null ||
            deviceIds is not null && deviceTypeIds is not null)
        {
            StoredPropertyExpressionService.Log.Error("Incorrect update property arguments");
            return;
        }

        try
        {
            if (deviceTypeIds is not null)
            {
                // The set removes duplicates, e.g. types [3] with derived types [4, 5] become {3,
                // 4, 5}.
                var deviceTypeIdsHash = new HashSet<int>();

                foreach (var deviceTypeId in deviceTypeIds)
                {
                    deviceTypeIdsHash.Add(deviceTypeId);
                    foreach (var derivedTypeId in this.deviceTypesInMemoryService.GetDerivedTypeIds(deviceTypeId, true))
                    {
                        deviceTypeIdsHash.Add(derivedTypeId);
                    }
                }

                // Devices without a device type are never included.
                deviceIds = this.cacheManagerDevice.GetDeviceIdsWhere(d =>
                    d.DeviceTypeId.HasValue && deviceTypeIdsHash.Contains(d.DeviceTypeId.Value));
            }

            if (deviceIds is not null)
            {
                var modifiedDevices = new List<int>();
                var modifiedProperties = new HashSet<string>();
            
                // Devices are evaluated one after another, each awaiting its own evaluation.
                foreach (var deviceId in deviceIds)
                {
                    var value = await queueItem.ExpressionStrategy.EvaluateAsync(deviceId);
                    // The modified-properties sets of all modified devices are joined. That set is
                    // later passed to the rules run as the changed properties of all modified devices.
                    var deviceModifiedProperties =  this
                        .cacheManagerDevice.UpdateDeviceState(
                            deviceId,
                            new Dictionary<string, string?>
                            {
                                { queueItem.PropertyId, value },
                            },
                            null,
                            queueItem.UserId);
            
                    // A device whose returned set lacks the calculated property is not counted as
                    // modified, and its other changed properties are not passed to the rules.
                    if (deviceModifiedProperties.Contains(queueItem.PropertyId))
                    {
                        modifiedProperties.UnionWith(deviceModifiedProperties);
                        modifiedDevices.Add(deviceId);
                    }
                }

                // Rules get the calculated property as the condition property and the union of
                // changes as changed properties, in one call for all modified devices.
                if (modifiedDevices.Count > 0)
                {
                    await this.rulesService.RunRulesAsync(
                        new RuleFilters
                        {
                            initiator = new RuleRunInitiator(RunRuleReason.StoredPropertyExpressionValueChange),
                            conditionProperties = [queueItem.PropertyId],
                            deviceIds = modifiedDevices,
                            changedProperties = modifiedProperties
                        });
                    
                    foreach (var deviceId in modifiedDevices) 
                    {
                        // Group mappings are applied per device, with only the calculated property
                        // id as the changed property.
                        this.groupMappingsService.ExecuteGroupMappingDevice(deviceId, [queueItem.PropertyId]);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // A failure midway leaves earlier devices updated in the cache, while rules and group
            // mappings are not run for them.
            StoredPropertyExpressionService.Log.Error(e, "Could not set device calculated property.");
        }
    }

    /// <summary>
    /// Picks the strategy by checking the view kinds in order: string macro, boolean expression,
    /// then arithmetic.
    /// </summary>
    private IExpressionStrategy FromView(string? defaultValue, StoredPropertyDeviceTypeExprView exprView, PropertyType propertyType)
    {
        if (exprView.IsStringMacro(out var stringMacroView))
        {
            return StringMacroExpressionStrategy.Create(
                stringMacroView.Expression,
                this.macrosService,
                defaultValue);
        }
        if (exprView.IsBooleanExpression(out var boolExprView))
        {
            return BoolExpressionStrategy.Create(boolExprView.Expression,
                this.cacheManagerDevice,
                this.deviceTypesInMemoryService,
                defaultValue);
        }
        if (exprView.IsArithmeticExpression(out var arithmeticView))
        {
            // The last argument is false only for datetime and Relative property types.
            return ArithmeticExpressionStrategy.Create(
                arithmeticView.Expression,
                this.macrosService,
                defaultValue,
                propertyType != PropertyType.datetime && propertyType != PropertyType.Relative);
        }
        
        // Any other view kind throws a plain Exception.
        throw new Exception($"Unknown expression type: {exprView.GetType().Name}");
    }

    /// <summary>
    /// Rejects an expression that would make propertyId depend on itself: every property the new
    /// expression reads must not equal propertyId or reach it through the registered dependencies.
    /// E.g. A reads B and B reads C; upserting C reading A walks A → B, finds C among B's
    /// dependencies and throws.
    /// </summary>
    private void ValidateExpressionDoesNotHaveRecursiveDependenciesUnsafe(string propertyId, IExpressionStrategy expressionStrategy)
    {
        // Depth-first walk over dependencies starting from g; it returns false as soon as
        // ancestorPropertyId is reached.
        bool CheckNoRecursion(string ancestorPropertyId, string g, Dictionary<string, IReadOnlyCollection<string>> propertyDependencyMap)
        {
            // A direct self-reference.
            if (g == ancestorPropertyId) return false;

            var stack = new Stack<string>([g]);
            var visited = new HashSet<string>();

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                
                // The visited set stops loops among existing entries; properties that are not
                // calculated have no entry and end the walk there.
                if (visited.Add(current) 
                    && propertyDependencyMap.TryGetValue(current, out var propertyDependencies) 
                    && propertyDependencies is { Count: > 0 })
                {
                    // The ancestor is checked before pushing, so it is never pushed and its own
                    // dependency list is never expanded.
                    if (propertyDependencies.Contains(ancestorPropertyId)) // recursion
                    {
                        return false;
                    }
                    
                    foreach (var v in propertyDependencies) 
                    {
                        if (!visited.Contains(v))
                        {
                            stack.Push(v);
                        }
                    }
                }
            }
            
            return true;
        }
        
        // The snapshot below still holds propertyId's old dependency list, which does no harm
        // because reaching propertyId ends the walk.
        var dependentProperties = expressionStrategy.GetPropertyIds();
        var propertyDependencyMap = new Dictionary<string, IReadOnlyCollection<string>>();
        
        foreach (var key in this.calculatedPropertiesDependantProperties.GetAllKeys())
        {
            if(this.calculatedPropertiesDependantProperties.TryGetValue(key, out var dependants) && dependants.Count > 0)
                propertyDependencyMap.Add(key, dependants);
        }
        
        foreach (var p in dependentProperties)
        {
            if(!CheckNoRecursion(propertyId, p, propertyDependencyMap))
            {
                StoredPropertyExpressionService.Log.Error("Could not update stored property for the recursive expression {PropertyId} - {ExprProperty}", propertyId, p);
                // Thrown with the recursive-expression error code and "id" as the parameter name.
                throw new InvalidArgumentException(ErrorCode.StoredPropertyRecursiveExpression, "id");
            }
        }
    }

    /// <summary>
    /// Throws on the first listed device type that has no free slot left.
    /// </summary>
    private void ValidateRemainingNumberOfCalculatedPropertiesForDeviceTypesUnsafe(IEnumerable<int> deviceTypeIds)
    {
        foreach (var deviceTypeId in deviceTypeIds)
        {
            if (this.GetRemainingNumberOfCalculatedPropertiesForDeviceTypeUnsafe(deviceTypeId) <= 0)
            {
                StoredPropertyExpressionService.Log.Error(
                    "The number of calculated properties for {DeviceTypeIds} device type has reached its allowed maximum.",
                    deviceTypeId);
                throw new InvalidArgumentException(ErrorCode.StoredPropertyExpressionPerDeviceTypeLimit, "deviceTypeIds");
            }
        }
    }

    /// <summary>
    /// Counts calculated properties assigned to the target type or to any of its parent types, each
    /// property counted once, and subtracts the count from the per-type maximum. E.g. with target
    /// 7, parent {2}, and P1 on [7], P2 on [2, 9], P3 on [9], the count is 2 and 18 slots remain.
    /// </summary>
    private int GetRemainingNumberOfCalculatedPropertiesForDeviceTypeUnsafe(int targetDeviceTypeId)
    {
        var total = 0;
        var parentTypeIds = this.deviceTypesInMemoryService.GetParentTypeIds(targetDeviceTypeId);
        
        foreach (var property in this.calculatedProperties)
        {
            var deviceTypeIds = property.Value.Item2;
            
            // Properties with null or empty type lists do not count against any type.
            if (deviceTypeIds is { Count: > 0 })
            {
                foreach (var deviceTypeId in deviceTypeIds)
                {
                    if (deviceTypeId == targetDeviceTypeId)
                    {
                        total++;
                        break;
                    }

                    if (parentTypeIds?.Count > 0 && parentTypeIds.Contains(deviceTypeId))
                    {
                        total++;
                        break;
                    }
                }
            }
        }

        total = StoredPropertyExpressionService.MaxCalculatedPropertiesPerDeviceType - total;
        // Clamped so callers never see a negative number of free slots.
        if (total < 0)
        {
            total = 0;
        }

        return total;
    }
    #endregion

    #region Queue Item
    
    /// <summary>
    /// Base of all work items; the strategy is the one captured at enqueue time and UserId is
    /// passed on to UpdateDeviceState.
    /// </summary>
    abstract record QueueItem(string PropertyId, int? UserId, IExpressionStrategy ExpressionStrategy);

    /// <summary>
    /// Recompute for every device of these types and of their derived types.
    /// </summary>
    record DeviceTypeQueueItem(
        string PropertyId,
        int? UserId,
        IExpressionStrategy ExpressionStrategy,
        IReadOnlyList<int> DeviceTypeIds) : QueueItem(PropertyId, UserId, ExpressionStrategy);
    
    /// <summary>
    /// Recompute for one device; the merger can turn pending items of this kind into a
    /// DeviceCollectionQueueItem.
    /// </summary>
    record DeviceQueueItem(string PropertyId, int? UserId, IExpressionStrategy ExpressionStrategy, int DeviceId) : QueueItem(PropertyId, UserId, ExpressionStrategy);
    
    /// <summary>
    /// Recompute for a set of devices built up by DeviceQueueMerger; the merger adds ids to this
    /// set in place.
    /// </summary>
    record DeviceCollectionQueueItem(string PropertyId, int? UserId, IExpressionStrategy ExpressionStrategy, HashSet<int> DeviceIds) : QueueItem(PropertyId, UserId, ExpressionStrategy);

    /// <summary>
    /// Decides which pending items count as the same work. Property ids are compared ignoring case,
    /// and two device-level items, single or collection, of the same property are equal whatever
    /// their device ids, which lets the queue hand them to DeviceQueueMerger.
    /// </summary>
    class QueueItemEqualityComparer : IEqualityComparer<QueueItem>
    {
        public bool Equals(QueueItem? x, QueueItem? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;

            if (!string.Equals(x.PropertyId, y.PropertyId, StringComparison.InvariantCultureIgnoreCase))  return false;

            if (x is DeviceTypeQueueItem xDeviceTypes &&
                y is DeviceTypeQueueItem yDeviceTypes)
            {
                if (ReferenceEquals(xDeviceTypes.DeviceTypeIds, yDeviceTypes.DeviceTypeIds)) return true;
                if (xDeviceTypes.DeviceTypeIds is null || yDeviceTypes.DeviceTypeIds is null) return false;

                if (xDeviceTypes.DeviceTypeIds.Count != yDeviceTypes.DeviceTypeIds.Count) return false;

                for (var i = 0; i < xDeviceTypes.DeviceTypeIds.Count; i++)
                {
                    if (xDeviceTypes.DeviceTypeIds[i] != yDeviceTypes.DeviceTypeIds[i]) return false;
                }
            }
            
            // A type-wide item is never equal to a device-level item.
            if (x is DeviceTypeQueueItem || 
                y is DeviceTypeQueueItem)
            {
                return false;
            }
            
            // Ignore UserId and ExpressionStrategy because we only need to update one. We take the existing one in the queue
            // Can be problematic if the stored property expressions are updated multiple times. 
            
            return true;
        }

        /// <summary>
        /// Hashes the property id, plus at most the first three device type ids for type-wide
        /// items, e.g. [4, 9, 12, 30] hashes the id with 4, 9 and 12; device-level items hash only
        /// the property id.
        /// </summary>
        public int GetHashCode([DisallowNull] QueueItem obj)
        {
            // Returns 0 for null even though the parameter is marked DisallowNull.
            if (obj == null) return 0;

            var hashCode = new HashCode();
            hashCode.Add(obj.PropertyId);

            if (obj is DeviceTypeQueueItem deviceTypeQueueItem)
            {
                var deviceTypeIds = deviceTypeQueueItem.DeviceTypeIds;
                if (deviceTypeIds is { Count: > 0 })
                {
                    var take = 3; // Take only the first 3 items
                    for (var i = 0; i < deviceTypeQueueItem.DeviceTypeIds.Count && i < take; i++)
                    {
                        hashCode.Add(deviceTypeQueueItem.DeviceTypeIds[i]);
                    }
                }
            }

            
            // Ignore UserId and ExpressionStrategy because we only need to update one. We take the existing one in the queue
            // Can be problematic if the stored property expressions are updated multiple times. 
            
            return hashCode.ToHashCode();
        }
    }

    #endregion
    
    /// <summary>
    /// Combines a pending item with a new one for the same property into one item covering both
    /// device sets: collection with single, collection with collection, two different single
    /// devices, or single with collection. Any other pair, such as the same device twice or a
    /// type-wide item, gives false with a null replacement. E.g. pending device 5 plus new device 8
    /// gives {5, 8}.
    /// </summary>
    private static bool DeviceQueueMerger(QueueItem oldItem, QueueItem newItem, [NotNullWhen(true)] out QueueItem? replacingItem)
    {
        // Unlike the comparer, this check compares property ids case-sensitively.
        if (oldItem.PropertyId != newItem.PropertyId) throw new Exception("Items that belong to different properties are not supposed to be compared.");
        
        if (oldItem is DeviceCollectionQueueItem oldDeviceCollection)
        {
            if (newItem is DeviceQueueItem newDeviceQueueItem)
            {
                var result = new DeviceCollectionQueueItem(
                    newDeviceQueueItem.PropertyId,
                    newDeviceQueueItem.UserId,
                    newDeviceQueueItem.ExpressionStrategy,
                    oldDeviceCollection.DeviceIds);
                
                result.DeviceIds.Add(newDeviceQueueItem.DeviceId);

                replacingItem = result;
                return true;
            }
            if (newItem is DeviceCollectionQueueItem newDeviceCollection)
            {
                // Copies the old ids into the new item's own set; the HashSet ignores ids already
                // present.
                foreach (var deviceId in oldDeviceCollection.DeviceIds)
                    newDeviceCollection.DeviceIds.Add(deviceId);
                
                replacingItem = newDeviceCollection;
                return true;
            }
        }
        
        if (oldItem is DeviceQueueItem oldDeviceQueueItem)
        {
            if (newItem is DeviceQueueItem newDeviceQueueItem)
            {
                // The same device twice skips this branch, and the method ends by returning false.
                if(oldDeviceQueueItem.DeviceId != newDeviceQueueItem.DeviceId)
                {
                    replacingItem = new DeviceCollectionQueueItem(
                        newItem.PropertyId,
                        newItem.UserId,
                        newItem.ExpressionStrategy,
                        [oldDeviceQueueItem.DeviceId, newDeviceQueueItem.DeviceId]);
                    return true;
                }
            }
            if (newItem is DeviceCollectionQueueItem newDeviceCollection)
            {
                replacingItem = newDeviceCollection;
                // The new collection item absorbs the old single device.
                newDeviceCollection.DeviceIds.Add(oldDeviceQueueItem.DeviceId);
                return true;
            }
        }

        replacingItem = null;
        return false;
    }
}
