using System;

namespace Dratavo.Cryptography.CertEnrol
{
    /// <summary>
    /// Creates cryptographic attributes via COM.
    /// </summary>
    public static class CryptAttributeFactory
    {
        /// <summary>
        /// Creates an attribute with the given OID and value.
        /// </summary>
        /// <param name="oid">The OID string.</param>
        /// <param name="encoding">The encoding type.</param>
        /// <param name="value">The attribute value.</param>
        public static object Create(string oid, EncodingType encoding, string value)
        {
            // Uses the default COM factory; the overload below accepts any Guid-to-object
            // delegate.
            return Create(oid, encoding, value, ComObjectFactory.CreateComObject);
        }

        /// <param name="comFactory">Delegate that creates a COM object by GUID.</param>
        public static object Create(string oid, EncodingType encoding, string value, Func<Guid, object> comFactory)
        {
            // Empty strings are rejected like null, yet both cases throw ArgumentNullException.
            if (string.IsNullOrEmpty(oid))
            {
                throw new ArgumentNullException("oid");
            }
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            // The OID object must be initialized before the attribute that references it; each COM
            // object comes from comFactory, so tests can supply fakes.
            dynamic objectId = comFactory.Invoke(ComGuids.ObjectIdGuid);
            objectId.InitializeFromValue(oid);

            dynamic attribute = comFactory.Invoke(ComGuids.X509AttributeGuid);
            attribute.Initialize(objectId, encoding, value);

            dynamic attributes = comFactory.Invoke(ComGuids.X509AttributesGuid);
            attributes.Add(attribute);

            dynamic cryptAttribute = comFactory.Invoke(ComGuids.CryptAttributeGuid);
            cryptAttribute.InitializeFromValues(attributes);

            // The returned object wraps a collection holding exactly one attribute, built from the
            // OID and value in that order.
            return cryptAttribute;
        }
    }
}
