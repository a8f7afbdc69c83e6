using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Serilog;
using Dratavo.Connect.ProtocolDefinitions.Loader.Profiles;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine;
using Dratavo.Connect.SemanticEngine.Models;

namespace Dratavo.Connect.ProtocolDefinitions.Loader;

/// <summary>
/// Holds one protocol's domain, its protocol profile and its device profiles, indexed by profile id
/// and by API type id.
/// </summary>
public class Protocol
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    private readonly ConcurrentDictionary<string, IProfileRepresentation> deviceProfiles = new ConcurrentDictionary<string, IProfileRepresentation>();
    private readonly ConcurrentDictionary<string, string> deviceProfilesApiKeyMap = new ConcurrentDictionary<string, string>();
    /// <summary>
    /// Writes to the two maps take this lock, so a reader never sees a profile whose API type ids
    /// are only partly mapped.
    /// </summary>
    private ReaderWriterLockSlim dictionaryLock = new ReaderWriterLockSlim();

    public Protocol()
    {
        ProfileRepresentationFactory = new ProfileRepresentationFactory();
        ActionFactory = new ActionFactory();
    }

    public string Id { get; private set; }
    public string Name { get; private set; }
    public bool IsLinkedConnectionStatus { get; private set; }
    public IDomain ProtocolDomain { get; set; }

    /// <summary>
    /// Gets the protocol profile.
    /// </summary>
    /// <value>
    /// The protocol profile.
    /// </value>
    public IProfileRepresentation ProtocolProfile { get; private set; }

    /// <summary>
    /// Gets the device profiles.
    /// </summary>
    /// <value>
    /// The device profiles.
    /// </value>
    public IEnumerable<IProfileRepresentation> DeviceProfiles => deviceProfiles.Values;

    /// <summary>
    /// Gets the JSON message factory.
    /// </summary>
    /// <value>
    /// The JSON message factory.
    /// </value>
    public JsonMessageFactory JsonMessageFactory { get; private set; }

    /// <summary>
    /// Gets or sets the profile representation factory.
    /// </summary>
    /// <value>
    /// The profile representation factory.
    /// </value>
    public IProfileRepresentationFactory ProfileRepresentationFactory { get; set; }

    /// <summary>
    /// Gets or sets the action factory.
    /// </summary>
    /// <value>
    /// The action factory.
    /// </value>
    public IActionFactory ActionFactory { get; set; }


    /// <summary>
    /// Loads the specified identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="name">The name.</param>
    /// <param name="domain">The domain.</param>
    /// <param name="protocol">The protocol.</param>
    /// <param name="profiles">The profiles.</param>
    public void Load(string id, string name, IDomain domain, IProfileRepresentation protocol, List<IProfileRepresentation> profiles)
    {
        Log.Information("Initializing protocol {S}", name);

        // The message factory is rebuilt from the domain on every Load, so earlier templates are
        // dropped.
        JsonMessageFactory = new JsonMessageFactory();
        JsonMessageFactory.Build(domain.AllMessages);

        Id = id;
        Name = name;
        ProtocolDomain = domain;
        ProtocolProfile = protocol;
        dictionaryLock.EnterWriteLock();
        try
        {
            // A duplicate profile id or API type id throws while the lock is held. Entries added
            // before the throw stay in the maps.
            foreach (var deviceProfile in profiles)
            {
                if (!deviceProfiles.TryAdd(deviceProfile.Id, deviceProfile))
                {
                    Log.Error("The device profile {ProfileId} is already defined in this protocol", deviceProfile.Id);
                    throw new InvalidOperationException($"The device profile {deviceProfile.Id} is already defined in this protocol");
                }

                foreach (var profileApiTypeId in deviceProfile.ApiTypeIds)
                {
                    if (!deviceProfilesApiKeyMap.TryAdd(profileApiTypeId, deviceProfile.Id))
                    {
                        Log.Error("The API type {ProfileApiTypeId} is already defined in this protocol", profileApiTypeId);
                        throw new InvalidOperationException($"The API type {profileApiTypeId} is already defined in this protocol");
                    }
                }
            }
        }
        finally
        {
            dictionaryLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Only deserializes the file and sets id, name and linked-connection status. Profiles are
    /// built later by ValidateProtocol.
    /// </summary>
    public bool Load(ISemanticEngine semanticEngine, string filename, string protocol)
    {
        Log.Information("Loading protocol definitions in file:{Filename}", filename);
        var success = Domain.Deserialize(protocol, out var domain, out Exception exception);

        if (!success)
        {
            Log.Error(exception, "Failed to deserialize definitions from file:{Filename}", filename);
            return false;
        }

        ProtocolDomain = domain;
        Id = domain.ProtocolDefinition.id;
        Name = domain.ProtocolDefinition.name;
        IsLinkedConnectionStatus = domain.ProtocolDefinition.linkedConnectionStatus;

        Log.Debug("Succesfully loaded protocol");

        return true;
    }

    /// <summary>
    /// Domain initialization must succeed before profiles are built, because both steps read
    /// domain.ProtocolDefinition.
    /// </summary>
    public bool ValidateProtocol(ISemanticEngine semanticEngine, Domain domain)
    {
        var builder = new StringBuilder();
        if (!domain.Initialize(semanticEngine, builder))
        {
            Log.Error("Failed to initialize protocol domain from file");
            Log.Error(builder.ToString());
            return false;
        }

        // Uses Id, so Load(semanticEngine, ...) must have run first.
        InitProtocolProfile(Id, domain.ProtocolDefinition.Protocol);
        if (!InitDeviceProfiles(semanticEngine, domain.ProtocolDefinition.Devices))
        {
            Log.Error("Failed initialize device profiles for protocol:{S}", Name);
            return false;
        }

        Log.Information("Successfully Validated definitions for protocol {S}", Name);
        return true;
    }

    public bool TryGetDeviceProfile(string id, out IProfileRepresentation profile)
    {
        return deviceProfiles.TryGetValue(id, out profile);
    }

    /// <summary>
    /// Attempts to get the device profile by searching for the profile id by searching the deviceProfilesApiKeyMap first
    /// and if the ID is defined in that map, return the profile for that device by looking it up in deviceProfiles.
    /// If it's not found in the map, return the profile defined in the device profiles.
    /// </summary>
    /// <param name="apiTypeId">The device profile identifier.</param>
    /// <param name="profile">The profile.</param>
    /// <returns></returns>
    public bool TryGetDeviceProfileByApiTypeId(string apiTypeId, out IProfileRepresentation profile)
    {
        dictionaryLock.EnterReadLock();
        try
        {
            profile = null;
            // An API type id found in the map resolves through its profile id. Any other value is
            // tried directly as a profile id.
            if (deviceProfilesApiKeyMap.TryGetValue(apiTypeId, out string profileId))
                return deviceProfiles.TryGetValue(profileId, out profile);

            return deviceProfiles.TryGetValue(apiTypeId, out profile);
        }
        finally
        {
            dictionaryLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Inits the device profiles.
    /// </summary>
    /// <param name="semanticEngine">The semantic engine.</param>
    /// <param name="devices">The devices.</param>
    /// <returns></returns>
    private bool InitDeviceProfiles(ISemanticEngine semanticEngine, List<Device> devices)
    {
        foreach (var device in devices)
        {
            // Every device must have a semantic entity with the same id. The first missing one
            // stops the loop, and profiles already added stay in place.
            ISemanticEntity semanticEntity = semanticEngine.GetSemanticEntity(device.id);
            if (semanticEntity == null)
            {
                Log.Error("Cannot find semantic model with id {DeviceId}", device.id);
                return false;
            }

            // Operations are checked only for leaf entities, meaning entities with no derived
            // entities.
            if (!semanticEngine.GetAllDerivedEntities(semanticEntity.Id).Any() && !CheckAllOperationsHaveProtocolRepresentation(semanticEntity, device))
            {
                Log.Error("Transaction validation failed");
                return false;
            }

            // Each entity is added under its own lock, so readers can see a partly filled set
            // while the loop runs.
            var profile = ProfileRepresentationFactory.Create(Id, device.ApiTypeId.Select(x => x.id).ToList(), semanticEntity);

            dictionaryLock.EnterWriteLock();
            try
            {
                if (!deviceProfiles.TryAdd(profile.Id, profile))
                {
                    Log.Error("The device profile {ProfileId} is already defined in this protocol", profile.Id);
                    return false;
                }

                foreach (var profileApiTypeId in profile.ApiTypeIds)
                {
                    if (!deviceProfilesApiKeyMap.TryAdd(profileApiTypeId, profile.Id))
                    {
                        Log.Error("The API type {ProfileApiTypeId} is already defined in this protocol", profileApiTypeId);
                        return false;
                    }
                }
            }
            finally
            {
                dictionaryLock.ExitWriteLock();
            }
        }

        return true;
    }

    /// <summary>
    /// Inits the protocol profile.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="transactions">The transactions.</param>
    private void InitProtocolProfile(string id, List<TransactionReference> transactions)
    {
        ProtocolProfile = new ProfileRepresentation
        {
            ProtocolId = id
        };

        foreach (var transaction in transactions)
        {
            var action = ActionFactory.Create(transaction);
            ProtocolProfile.Actions.Add(action.Id, action);
        }
    }

    /// <summary>
    /// Checks all operations have protocol representation.
    /// </summary>
    /// <param name="semanticEntity">The semantic entity.</param>
    /// <param name="device">The device.</param>
    /// <returns></returns>
    private bool CheckAllOperationsHaveProtocolRepresentation(ISemanticEntity semanticEntity, Device device)
    {
        // Operations are checked in order. A hidden operation, or an event that has no
        // transaction, is skipped and the check goes on with the next operation.
        foreach (var operation in semanticEntity.GetOperations().ToList())
        {
            // "none#none" marks a placeholder operation and needs no transaction.
            if (operation.Operation.Id.Equals("none#none"))
            {
                Log.Information("Skipping validation protocol representation of placeholder action for device: {DeviceId}", device.id);
                continue;
            }

            if (device.Transactions.Keys.Where(x => x == operation.Operation.Id).Any())
                continue;

            if (operation.Operation.HideCondition != null && operation.Operation.HideCondition.HideProtocolConditions != null &&
                operation.Operation.HideCondition.HideProtocolConditions.Any(x => x == Id))
            {
                Log.Information("Semantic Operation {OperationId} in device {DeviceId} is hidden for {S}", operation.Operation.Id, device.id, Id);
                continue;
            }

            if (operation.Operation.IsEvent)
            {
                Log.Information("Semantic Operation {OperationId} in device {DeviceId} is an event but does not have a protocol representation for {S}", operation.Operation.Id, device.id,
                    Id);
                continue;
            }

            // An abstract action passes even when it has no conversion. That case is only logged
            // as a warning.
            if (operation.Operation.IsActionAbstract)
            {
                if (!semanticEntity.OperationHasConversion(operation.Operation.Id))
                {
                    Log.Warning("Operation {OperationId} is abstract and has no conversion for {DeviceId}", operation.Operation.Id, device.id);
                }

                continue;
            }

            Log.Error("Semantic Operation {OperationId} in device {DeviceId} does not have a protocol representation", operation.Operation.Id, device.id);
            return false;
        }

        return true;
    }
}
