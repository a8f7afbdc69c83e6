using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

namespace Dratavo.Connect.ManagementServer.Services.Properties;

/// <summary>
/// Reads property values and types and checks values against property types.
/// </summary>
public interface IPropertyService
{
	/// <summary>
	/// Returns false when the state has no value for the property.
	/// </summary>
	bool TryGetPropertyValue(StateLite state, string propertyId, out string value);
	/// <summary>
	/// Returns false when the profile does not define the property.
	/// </summary>
	bool TryGetPropertyType(ProfileRepresentation profile, string propertyId, out PropertyType type);

	/// <summary>
	/// Tries to get the Property Type of a Property from the profile using the State Property Id.
	/// </summary>
	bool TryGetPropertyTypeByStatePropertyId(ProfileRepresentation profile, string statePropertyId, out PropertyType type);

	/// <summary>
	/// Checks that the text value can be read as the given property type.
	/// </summary>
	bool IsValidPropertyTypeValue(PropertyType type, string value);
}
