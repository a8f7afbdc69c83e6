/*
 * Holds one protocol's identity, domain, protocol-level profile and device profiles, with lookup
 * by profile id or by API type id. Profiles arrive in one of two ways. The first Load takes them
 * ready-made and also builds the JSON message skeletons. Otherwise the string Load deserializes
 * the domain, and ValidateProtocol then initializes it against the semantic engine and derives the
 * protocol profile plus one profile per device. The profile map and the API-type map change
 * together under a reader-writer lock, so a lookup through both never sees one updated without the
 * other.
 */
using System.Collections.Concurrent;
using System.Text;
using Serilog;
using Dratavo.IoT.ProtocolDefinitions.Loader.Profiles;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.SemanticEngine;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ProtocolDefinitions.Loader;

public class Protocol
{
    /// <summary>
    /// Log entries carry this class as their source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
    private readonly ConcurrentDictionary<string, IProfileRepresentation> deviceProfiles = new();
    /// <summary>
    /// Maps API type id to profile id; each value names a profile that was already added to
    /// deviceProfiles.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> deviceProfilesApiKeyMap = new();
    /// <summary>
    /// Holds the write lock around each batch of additions to both maps, and the read lock around
    /// the two-step API type lookup.
    /// </summary>
    private System.Threading.ReaderWriterLockSlim dictionaryLock = new();

    public Protocol()
    {
        this.ProfileRepresentationFactory = new ProfileRepresentationFactory();
        this.ActionFactory = new ActionFactory();
    }

    public string Id { get; private set; }

    public string Name { get; private set; }

    public bool IsLinkedConnectionStatus { get; private set; }

    public IDomain ProtocolDomain { get; set; }

    public IProfileRepresentation ProtocolProfile { get; private set; }

    public IEnumerable<IProfileRepresentation> DeviceProfiles => this.deviceProfiles.Values;

    public JsonMessageFactory JsonMessageFactory { get; private set; }

    public IProfileRepresentationFactory ProfileRepresentationFactory { get; set; }

    public IActionFactory ActionFactory { get; set; }

    /// <summary>
    /// Throws InvalidOperationException on a repeated profile id or API type id; profiles and keys
    /// added before the failure stay in the maps.
    /// </summary>
    public void Load(string id, string name, IDomain domain, IProfileRepresentation protocol, List<IProfileRepresentation> profiles)
    {
        Log.Information("Initializing protocol {S}", name);
        // JsonMessageFactory is assigned only in this overload.
        this.JsonMessageFactory = new JsonMessageFactory();
        this.JsonMessageFactory.Build(domain.AllMessages);
        this.Id = id;
        this.Name = name;
        this.ProtocolDomain = domain;
        this.ProtocolProfile = protocol;
        this.dictionaryLock.EnterWriteLock();
        try
        {
            foreach (var p in profiles)
            {
                if (!this.deviceProfiles.TryAdd(p.Id, p))
                {
                    Log.Error("The device profile {ProfileId} is already defined in this protocol", p.Id);
                    throw new InvalidOperationException("The device profile " + p.Id + " is already defined in this protocol");
                }

                foreach (var apiKey in p.ApiTypeIds)
                {
                    if (!this.deviceProfilesApiKeyMap.TryAdd(apiKey, p.Id))
                    {
                        Log.Error("The API type {ProfileApiTypeId} is already defined in this protocol", apiKey);
                        throw new InvalidOperationException("The API type " + apiKey + " is already defined in this protocol");
                    }
                }
            }
        }
        finally
        {
            this.dictionaryLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Deserializes the definition text and copies the id, name and linked-connection flag from it;
    /// ValidateProtocol builds the profiles later and needs the Id set here.
    /// </summary>
    public bool Load(ISemanticEngine semanticEngine, string filename, string protocol)
    {
        Log.Information("Loading protocol definitions in file:{Filename}", filename);

        if (!Domain.Deserialize(protocol, out var deserializedProtocol, out var exc))
        {
            Log.Error(exc, "Failed to deserialize definitions from file:{Filename}", filename);
            // A failure is logged with its exception and reported as false, and the protocol's
            // earlier state is left unchanged.
            return false;
        }

        this.ProtocolDomain = deserializedProtocol;
        this.Id = deserializedProtocol.ProtocolDefinition.id;
        this.Name = deserializedProtocol.ProtocolDefinition.name;
        this.IsLinkedConnectionStatus = deserializedProtocol.ProtocolDefinition.linkedConnectionStatus;

        Log.Debug("Succesfully loaded protocol");
        return true;
    }

    /// <summary>
    /// Runs after the string Load. It first initializes the domain against the semantic engine,
    /// collecting messages in errors. It then builds the protocol profile from the domain's
    /// transactions and the device profiles from its devices. It returns false on the first
    /// failure, and by then the protocol profile may already have been replaced.
    /// </summary>
    public bool ValidateProtocol(ISemanticEngine semanticEngine, Domain domain)
    {
        var errors = new StringBuilder();
        if (!domain.Initialize(semanticEngine, errors))
        {
            Log.Error("Failed to initialize protocol domain from file");
            Log.Error(errors.ToString());
            return false;
        }

        this.InitProtocolProfile(this.Id, domain.ProtocolDefinition.Protocol);

        if (!this.InitDeviceProfiles(semanticEngine, domain.ProtocolDefinition.Devices))
        {
            Log.Error("Failed initialize device profiles for protocol:{S}", this.Name);
            return false;
        }

        Log.Information("Successfully Validated definitions for protocol {S}", this.Name);
        return true;
    }

    public bool TryGetDeviceProfile(string id, out IProfileRepresentation profile)
    {
        // This is a single read of one map, so no lock is taken.
        return this.deviceProfiles.TryGetValue(id, out profile);
    }

    public bool TryGetDeviceProfileByApiTypeId(string apiTypeId, out IProfileRepresentation profile)
    {
        this.dictionaryLock.EnterReadLock();
        try
        {
            profile = null;
            // Example: with API type X mapped to profile P this returns P; if X is unmapped, X
            // itself is tried as a profile id.
            if (this.deviceProfilesApiKeyMap.TryGetValue(apiTypeId, out var profileId))
            {
                return this.deviceProfiles.TryGetValue(profileId, out profile);
            }

            return this.deviceProfiles.TryGetValue(apiTypeId, out profile);
        }
        finally
        {
            this.dictionaryLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Stops at the first device that fails and returns false; profiles added for earlier devices
    /// stay registered.
    /// </summary>
    private bool InitDeviceProfiles(ISemanticEngine semanticEngine, List<Device> devices)
    { 
        foreach (var device in devices)
        {
            SemanticEngine.Models.ISemanticEntity semanticEntity = null;

            semanticEntity = semanticEngine.GetSemanticEntity(device.id);
            if (semanticEntity == null)
            {
                Log.Error("Cannot find semantic model with id {DeviceId}", device.id);
                return false;
            }

            // Only entities with no derived entities must have a transaction for each operation;
            // entities that others derive from skip the check.
            if (!semanticEngine.GetAllDerivedEntities(semanticEntity.Id).Any() && !this.CheckAllOperationsHaveProtocolRepresentation(semanticEntity, device))
            {
                Log.Error("Transaction validation failed");
                return false;
            }

            var profile = this.ProfileRepresentationFactory.Create(this.Id, device.ApiTypeId.Select(x => x.id).ToList(), semanticEntity);
            // The lock is held per device and covers both maps' additions for that profile.
            this.dictionaryLock.EnterWriteLock();
            try
            {
                if (!this.deviceProfiles.TryAdd(profile.Id, profile))
                {
                    Log.Error("The device profile {ProfileId} is already defined in this protocol", profile.Id);
                    return false;
                }

                foreach (var apiKey in profile.ApiTypeIds)
                {
                    if (!this.deviceProfilesApiKeyMap.TryAdd(apiKey, profile.Id))
                    {
                        Log.Error("The API type {ProfileApiTypeId} is already defined in this protocol", apiKey);
                        return false;
                    }
                }
            }
            finally
            {
                this.dictionaryLock.ExitWriteLock();
            }
        }

        return true;
    }

    private void InitProtocolProfile(string id, List<TransactionReference> transactions)
    {
        // A fresh profile replaces the old one on each call, so actions never pile up across
        // validations.
        this.ProtocolProfile = new ProfileRepresentation
        {
            ProtocolId = id,
        };

        foreach (var t in transactions)
        {
            Action action = this.ActionFactory.Create(t);
            // Actions are keyed by their Id, which comes from the transaction reference's id.
            this.ProtocolProfile.Actions.Add(action.Id, action);
        }
    }

    /// <summary>
    /// An operation without a matching transaction is tolerated if it is the none#none placeholder,
    /// is hidden for this protocol's id, is an event, or is action-abstract, with a warning when it
    /// has no conversion; any other such operation fails the check.
    /// </summary>
    private bool CheckAllOperationsHaveProtocolRepresentation(SemanticEngine.Models.ISemanticEntity semanticEntity, Device device)
    {
        foreach (var operation in semanticEntity.GetOperations().ToList())
        {
            if (operation.Operation.Id.Equals("none#none"))
            {
                Log.Information("Skipping validation protocol representation of placeholder action for device: {DeviceId}", device.id);
                continue;
            }

            if (!device.Transactions.Keys.Where(x => x == operation.Operation.Id).Any())
            {
                if (operation.Operation.HideCondition != null
                        && operation.Operation.HideCondition.HideProtocolConditions != null
                        && operation.Operation.HideCondition.HideProtocolConditions.Any(x => x == this.Id))
                {
                    Log.Information("Semantic Operation {OperationId} in device {DeviceId} is hidden for {S}", operation.Operation.Id, device.id, this.Id);
                    continue;
                }

                if (operation.Operation.IsEvent)
                {
                    Log.Information("Semantic Operation {OperationId} in device {DeviceId} is an event but does not have a protocol representation for {S}", operation.Operation.Id, device.id, this.Id);
                    continue;
                }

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
        }

        return true;
    }
}
