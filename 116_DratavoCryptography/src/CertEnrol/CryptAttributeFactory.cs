namespace Dratavo.Cryptography.CertEnrol;

using System;

/// <summary>
/// CryptAttribute Factory class.
/// </summary>
public static class CryptAttributeFactory
{
    /// <summary>
    /// Create a CertEnrol CryptAttribute object for adding to a request.
    /// </summary>
    /// <param name="oid">OID value.</param>
    /// <param name="encoding">Encoding type.</param>
    /// <param name="value">Attribute value.</param>
    /// <returns>CryptAttribute.</returns>
    public static object Create(string oid, EncodingType encoding, string value)
    {
        // Empty strings are rejected as well as null, both raising ArgumentNullException.
        if (string.IsNullOrEmpty(oid))
        {
            throw new ArgumentNullException(nameof(oid));
        }

        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentNullException(nameof(value));
        }

        // The four objects must be built in this order: each Initialize call takes the object made
        // in the step before, so the OID wraps into an attribute, the attribute into a collection,
        // and the collection into the CryptAttribute.
        dynamic objectId = ComObjectFactory.CreateComObject(ComGuids.ObjectIdGuid);
        objectId.InitializeFromValue(oid);

        dynamic attribute = ComObjectFactory.CreateComObject(ComGuids.X509AttributeGuid);
        // The encoding argument tells the attribute how value is encoded.
        attribute.Initialize(objectId, encoding, value);

        dynamic attributes = ComObjectFactory.CreateComObject(ComGuids.X509AttributesGuid);
        attributes.Add(attribute);

        dynamic cryptAttribute = ComObjectFactory.CreateComObject(ComGuids.CryptAttributeGuid);
        cryptAttribute.InitializeFromValues(attributes);

        return cryptAttribute;
    }

    /// <summary>
    /// Create a CertEnrol CryptAttribute object for adding to a request.
    /// </summary>
    /// <param name="oid">OID value.</param>
    /// <param name="encoding">Encoding type.</param>
    /// <param name="value">Attribute value.</param>
    /// <param name="comFactory">Function used to return a COM object.</param>
    /// <returns>CryptAttribute.</returns>
    public static object Create(string oid, EncodingType encoding, string value, Func<Guid, object> comFactory)
    {
        if (string.IsNullOrEmpty(oid))
        {
            throw new ArgumentNullException(nameof(oid));
        }

        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentNullException(nameof(value));
        }

        // Every object comes from comFactory instead of ComObjectFactory, so callers can supply
        // substitute objects; the factory must return an object exposing the member called on it
        // for each GUID.
        dynamic objectId = comFactory(ComGuids.ObjectIdGuid);
        objectId.InitializeFromValue(oid);

        dynamic attribute = comFactory(ComGuids.X509AttributeGuid);
        attribute.Initialize(objectId, encoding, value);

        dynamic attributes = comFactory(ComGuids.X509AttributesGuid);
        attributes.Add(attribute);

        dynamic cryptAttribute = comFactory(ComGuids.CryptAttributeGuid);
        cryptAttribute.InitializeFromValues(attributes);

        return cryptAttribute;
    }
}
