using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Macros;

/// <summary>
/// Provides functionality for parsing macro strings
/// </summary>
public interface IMacrosService : IAsyncDisposable
{
	/// <summary>
	/// Must complete before the other members are used; the rest of the contract is not specified
	/// for an uninitialized service.
	/// </summary>
	Task InitializeAsync();

	/// <summary>
	/// Gets the placeholders dictionary filtered by the specified device types.
	/// </summary>
	/// <param name="deviceTypeProperties">Dictionary of device type IDs and their properties.</param>
	/// <param name="deviceTypeExcludedProperties">The excluded properties.</param>
	/// <returns>A list of macro strings.</returns>
	List<string> GetMacroPlaceholdersByDeviceTypeProperties(Dictionary<int, IEnumerable<ProfilePropertyView>> deviceTypeProperties, IEnumerable<string> deviceTypeExcludedProperties);

	/// <summary>
	/// Analyzes a string with macros to find all macro occurrences.
	/// </summary>
	/// <param name="stringWithMacros">The string to analyze.</param>
	/// <returns>An <see cref="IMacroProbe"/> with consecutive parts.</returns>
	IMacroProbe AnalyzeString(string stringWithMacros);

	/// <summary>
	/// Checks if a string with macros contains macros with the specified property.
	/// </summary>
	/// <param name="stringWithMacros">The string to analyze.</param>
	/// <param name="property">The property name.</param>
	bool ContainsMacroId(string stringWithMacros, string property);
}
