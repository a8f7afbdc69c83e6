using Dratavo.IoT.ManagementServer.Protocols;
using Dratavo.IoT.ManagementServer.Services.SearchQuery;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.SemanticEngine;
using Device = Dratavo.IoT.ProtocolDefinitions.Parser.Device;
using ProtocolDefinition = Dratavo.IoT.ManagementServer.Protocols.ProtocolDefinition;
namespace Dratavo.IoT.ManagementServer.Services.ProtocolDefinitions;

/// <summary>
///     Provides knowledge about the available protocol definitions. Contains methods for retrieving specific definitions,
///     and definition file names. Also provides methods for searching the service for specific expressions, and for parsing
///     protocol definitions from files.
/// </summary>
public interface IProtocolDefinitionService
{
    /// <summary>
    ///     Tries to obtain protocol definition by its InternalId (Id).
    /// </summary>
    /// <param name="id">Id of the protocol.</param>
    /// <param name="definition">
    ///     The found protocol definition matching the specified Id, or <c>null</c> if no protocol
    ///     definition is found.
    /// </param>
    /// <returns>True if protocol definition is returned; otherwise false.</returns>
    bool TryGetProtocolDefinition(string id, out IProtocolDefinition definition);

    /// <summary>
    ///     Tries to obtain protocol definition by its InternalId (Id).
    /// </summary>
    /// <param name="id">Id of the protocol.</param>
    /// <param name="filename">
    ///     The found protocol definition file name matching the specified Id, or <c>null</c> if no protocol
    ///     definition is found.
    /// </param>
    /// <returns>True if protocol definition is returned; otherwise false.</returns>
    bool TryGetProtocolDefinitionFileName(string id, out string filename);

    /// <summary>
    ///     Processes all protocol information, updates the protocol definitions, profiles and device list information.
    /// </summary>
    /// <remarks>To only be called after the storage has been updated post service initialization.</remarks>
    void ProcessProtocolDefinitions();

    /// <summary>
    /// Loads protocol definition from file.
    /// </summary>
    /// <param name="directoryPath">Directory where protocol definitions are stored.</param>
    /// <param name="searchPattern">Search pattern.</param>
    /// <param name="searchOption">Search option.</param>
    /// <param name="semanticEngine">SE instance used for all loaded protocol definitions.</param>
    /// <returns>true if at least one protocol definition found and processed otherwise false.</returns>
    bool LoadProtocolDefinitionFromFile(string directoryPath, string searchPattern, SearchOption searchOption, ISemanticEngine semanticEngine);

    /// <summary>
    /// Get device list available in protocol definition.
    /// </summary>
    /// <param name="isLocal">Boolean value indicating wether to search list for local or universal protocol definition.</param>
    /// <returns>List of devices supported by protocol.</returns>
    List<Device> GetProtocolDeviceList(bool isLocal);

    /// <summary>
    /// Get list of protocol definitions available on server.
    /// </summary>
    /// <returns>List of protocol definitions.</returns>
    List<ProtocolDefinition> GetProtocolDefinitionList(bool isUploaded);
    
    /// <summary>
    /// Gets the list of SCEPI REST API device profiles.
    /// </summary>
    /// <param name="isUploaded">Flag to get list related to uploaded protocol definition, false returns OOB protocol definition.</param>
    /// <returns>List of device profiles.</returns>
    List<IProfileRepresentation> GetRestApiDeviceProfiles(bool isUploaded);

    /// <summary>
    /// Generates the mapping of Protocol InternalId to its credential type.
    /// </summary>
    /// <param name="isUploaded">Flag to get the mapping of internal id to credential type of the uploaded protocol definitions, false returns OOB protocol definition.</param>
    /// <returns>A dictionary containing protocol InternalIds as keys and their credential types as values.</returns>
    IDictionary<string, ProtocolCredentialType> GetProtocolInternalIdToCredentialTypeMap(bool isUploaded);
}
