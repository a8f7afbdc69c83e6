/*
 * Reads property values from a device state snapshot and property types from a profile, and checks
 * whether a string value fits a property type. State property ids may carry array subscripts, so
 * they are turned into the subscript-free form before the profile lookup. IP types get an extra
 * address-family check after the general conversion.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ManagementServer.Services.Properties
{
    /// <inheritdoc cref="IPropertyService"/>
    public class PropertyService : IPropertyService
    {
        /// <inheritdoc cref="IPropertyService"/>
        public bool TryGetPropertyValue(StateLite stateLite, string propertyId, out string value)
        {
            // Either null argument throws, with no parameter name given; a missing key is reported
            // through the false return instead.
            if (stateLite is null || propertyId is null)
            {
                throw new ArgumentNullException();
            }

            if (!stateLite.Properties.TryGetValue(propertyId, out string usedValue))
            {
                // The out value is set to null on a miss so that it is always assigned.
                value = null;
                return false;
            }

            value = usedValue;
            return true;
        }

        /// <inheritdoc cref="IPropertyService"/>
        public bool TryGetPropertyType(ProfileRepresentation profile, string propertyId, out PropertyType type)
        {
            if (profile is null || propertyId is null)
            {
                throw new ArgumentNullException();
            }

            if (!profile.Properties.TryGetValue(propertyId, out var profileProperty))
            {
                // PropertyTypeInvalid marks the miss, so callers should go by the return value.
                type = PropertyType.PropertyTypeInvalid;
                return false;
            }

            type = profileProperty.Type.Type;
            return true;
        }

        /// <inheritdoc cref="IPropertyService"/>
        public bool TryGetPropertyTypeByStatePropertyId(ProfileRepresentation profile, string statePropertyId, out PropertyType type)
        {
            if (profile is null || statePropertyId is null)
            {
                throw new ArgumentNullException();
            }

            // For example, "ports[3]" is looked up in the profile as "ports[]".
            var profilePropertyId = GetProfilePropertyId(statePropertyId);
            return TryGetPropertyType(profile, profilePropertyId, out type);
        }

        /// <inheritdoc cref="IPropertyService"/>
        public bool IsValidPropertyTypeValue(PropertyType type, string value)
        {
            var isIpAddress = type is PropertyType.PropertyTypeIPv4 or PropertyType.PropertyTypeIPv6;
            var isConverted = TypeConverter.TryGetSystemTypedValue(value, type, out var convertedValue);
            // Non-IP types, and any value that fails conversion, are decided by conversion alone.
            if (!isConverted || !isIpAddress)
            {
                return isConverted;
            }

            if (convertedValue is not IPAddress ipAddress)
            {
                return false;
            }

            // The address family is checked separately, so an IPv4-typed value that converts to an
            // IPv6 address returns false.
            return type == PropertyType.PropertyTypeIPv4 && ipAddress.IsIpv4Address() ||
                   type == PropertyType.PropertyTypeIPv6 && ipAddress.IsIpv6Address();
        }

        private string GetProfilePropertyId(string statePropertyId)
        {
            // Each subscript is matched on its own, stopping at the first ']', so "a[1].b[2]"
            // becomes "a[].b[]"; "a[0]" becomes "a[]".
            var arrayIndexPattern = "(\\[[^\\]]+\\])";
            // If matching runs past the configured timeout, Regex.Replace throws
            // RegexMatchTimeoutException instead of returning.
            return Regex.Replace(statePropertyId, arrayIndexPattern, "[]", RegexOptions.None, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
        }
    }
}
