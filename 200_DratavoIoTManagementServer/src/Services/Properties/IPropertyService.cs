using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Definitions.Options;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ManagementServer.Services.Properties;

/// <summary>
/// Interface for the Property Service.
/// </summary>
public interface IPropertyService
{
    /// <summary>
    ///     Tries to get the value of the specified property from the specified state.
    /// </summary>
    /// <param name="state">The State to search for the property value.</param>
    /// <param name="propertyId">Property Id.</param>
    /// <param name="value">The value of the specified property in the specified state, if it's found,
    /// otherwise the default value of the property's type defined in the state; or <c>null</c>,
    /// if the property doesn't exist in the profile.</param>
    /// <returns><c>True</c>, if the value of the property was found, otherwise <c>false</c>.</returns>
    bool TryGetPropertyValue(StateLite state, string propertyId, out string value);

    /// <summary>
    ///     Tries to get the type of the specified property from the specified profile.
    /// </summary>
    /// <param name="profile">The Profile.</param>
    /// <param name="propertyId">Property Id.</param>
    /// <param name="type">The variable to write the property type, if it's found,
    /// otherwise the default value of the property's type.</param>
    /// <returns><c>True</c>, if the type of the property was found, otherwise <c>false</c>.</returns>
    bool TryGetPropertyType(ProfileRepresentation profile, string propertyId, out PropertyType type);

    /// <summary>
    ///     Tries to get the type of the specified state property from the specified profile.
    /// </summary>
    /// <param name="profile">The Profile.</param>
    /// <param name="statePropertyId">Property Id.</param>
    /// <param name="type">The variable to write the property type, if it's found,
    /// otherwise the default value of the property's type.</param>
    /// <returns><c>True</c>, if the type of the property was found, otherwise <c>false</c>.</returns>
    bool TryGetPropertyTypeByStatePropertyId(ProfileRepresentation profile, string statePropertyId, out PropertyType type);

    /// <summary>
    /// Validates if the specified value is valid for the specified type. The condition check for <see cref="PropertyTypeOption.IsLessThan"/> and <see cref="PropertyTypeOption.IsGreaterThan"/>
    /// in <see cref="PropertyType.Number"/> will be ignore upon valid check. To check against these conditions, use <see cref="IWorkflowHelperService.IsValidPropertyTypeValue"/>.
    /// </summary>
    /// <param name="type">Property type to check against.</param>
    /// <param name="value">The value to check for validity.</param>
    bool IsValidPropertyTypeValue(PropertyType type, string value);
}
