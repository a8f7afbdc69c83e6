using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Protocols;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine;

using System.Collections.Generic;
using System.IO;

using Device = Dratavo.Connect.ProtocolDefinitions.Parser.Device;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.Protocols.ProtocolDefinition;
using ProtocolCredentialType = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolCredentialType;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolDefinitions;

/// <summary>
/// Loads protocol definitions and answers lookups on them by id.
/// </summary>
public interface IProtocolDefinitionService
{
	/// <summary>
	/// Returns false when no definition has the id.
	/// </summary>
	bool TryGetProtocolDefinition(string id, out IProtocolDefinition definition);
	/// <summary>
	/// The file name is null when no file is known for the id.
	/// </summary>
	bool TryGetProtocolDefinitionFileName(string id, out string? filename);
	/// <summary>
	/// Call after loading so that lookups see the loaded definitions.
	/// </summary>
	void ProcessProtocolDefinitions();

	/// <summary>
	/// Returns whether loading from the matching files succeeded.
	/// </summary>
	bool LoadProtocolDefinitionFromFile(string directoryPath, string searchPattern, SearchOption searchOption,
		ISemanticEngine semanticEngine);

	/// <summary>
	/// The flag selects local or uploaded definitions.
	/// </summary>
	List<Device> GetProtocolDeviceList(bool isLocal);

	/// <summary>
	/// Uploaded and local definitions are listed separately.
	/// </summary>
	List<ProtocolDefinition> GetProtocolDefinitionList(bool isUploaded = false);

	/// <summary>
	/// The flag selects uploaded or local definitions.
	/// </summary>
	List<IProfileRepresentation> GetRestApiDeviceProfiles(bool isUploaded);

	/// <summary>
	/// Retrieves the protocol internal ids mapped to their Protocol Credential Type.
	/// </summary>
	/// <param name="isUploaded">
	/// Specifies whether the protocol definitions are uploaded.
	/// <see langword="true"/> indicates the protocol definitions are uploaded,
	/// <see langword="false"/> indicates local.
	/// </param>
	IDictionary<string, ProtocolCredentialType> GetProtocolInternalIdToCredentialTypeMap(bool isUploaded);
}
