/*
 * Looks up property values in a state snapshot and property types in a profile, and checks whether
 * a string value fits a property type. A state property id carries concrete subscripts such as
 * "a[1]", while the profile keys the same property as "a[]", so the id is rewritten before the
 * profile lookup. IP types get an extra address-family check after conversion.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Dratavo.Connect.ManagementServer.Services.Properties
{
    public class PropertyService : IPropertyService
    {
        public bool TryGetPropertyValue(StateLite stateLite, string propertyId, out string value)
        {
            // Null arguments throw instead of returning false, so callers must check for null
            // before calling.
            if (stateLite == null || propertyId == null)
            {
                throw new ArgumentNullException();
            }

            // An unknown id returns false and sets value to null; a stored null value still
            // returns true.
            if (!stateLite.Properties.TryGetValue(propertyId, out string found))
            {
                value = null;
                return false;
            }

            value = found;
            return true;
        }

        public bool TryGetPropertyType(ProfileRepresentation profile, string propertyId, out PropertyType type)
        {
            if (profile == null || propertyId == null)
            {
                throw new ArgumentNullException();
            }

            // Both failure paths set type to PropertyType.@null, so the out value is defined even
            // when false is returned.
            if (!profile.Properties.TryGetValue(propertyId, out ProfileProperty prop))
            {
                type = PropertyType.@null;
                return false;
            }

            ResourceType resourceType = prop.Type;
            // A profile property with no Type counts as not found.
            if (resourceType == null)
            {
                type = PropertyType.@null;
                return false;
            }

            type = resourceType.Type;
            return true;
        }

        public bool TryGetPropertyTypeByStatePropertyId(ProfileRepresentation profile, string statePropertyId, out PropertyType type)
        {
            if (profile == null || statePropertyId == null)
            {
                throw new ArgumentNullException();
            }

            // For example, "ports[3].name" becomes "ports[].name" before the profile lookup.
            string propertyId = GetProfilePropertyId(statePropertyId);
            return TryGetPropertyType(profile, propertyId, out type);
        }


        public bool IsValidPropertyTypeValue(PropertyType type, string value)
        {
            bool checkingIP = type == PropertyType.ipv4 || type == PropertyType.ipv6;
            bool success = TypeConverter.TryGetSystemTypedValue(value, type, out object output);

            // For non-IP types, conversion success alone decides the result, and a failed
            // conversion returns false for every type.
            if (!success || !checkingIP)
            {
                return success;
            }

            // Conversion may accept either address family, so an ipv4 type rejects an address that
            // is IPv6, and the reverse; output that is not an IPAddress also fails.
            if (!(output is IPAddress ip) || (type == PropertyType.ipv4 && !ip.IsIpv4Address()) || (type == PropertyType.ipv6 && !ip.IsIpv6Address()))
            {
                return false;
            }

            return true;
        }

        private string GetProfilePropertyId(string statePropertyId)
        {
            // Each subscript is matched on its own: "a[1].b[2]" becomes "a[].b[]", since a match
            // stops at the first "]". The timeout stops slow matches on long ids.
            string subscript = @"(\[[^\]]+\])";
            return Regex.Replace(statePropertyId, subscript, "[]", RegexOptions.None, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
        }
    }
}
