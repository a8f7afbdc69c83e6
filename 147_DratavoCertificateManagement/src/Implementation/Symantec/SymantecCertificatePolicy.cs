/*
 * Wraps a certificate enrollment policy response so that it is held both as a deserialized
 * getPoliciesResponse object and as its XML text. Either constructor fills both fields, and
 * ToString hands back the XML. Every query method first picks one enrollment policy through
 * GetEnrollmentPolicy, by profile OID or by falling back to the first policy, and then reads that
 * policy's attributes. The name-value methods map each attribute name, with a leading "$" removed,
 * to its mandatory flag. GetAllNameValuePairs merges the subject, alternative-subject and
 * search-data maps so that a required flag is never turned back to optional.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Dratavo.CertificateManagement.Implementation.Interop.Symantec;
using Attributes = Dratavo.CertificateManagement.Implementation.Interop.Symantec.Attributes;
using Dratavo.Utilities.Extensions;

namespace Dratavo.CertificateManagement.Implementation.Symantec
{
    /// <summary>
    /// A certificate policy object based on enrollment portal policy.
    /// </summary>
    public class SymantecCertificatePolicy
    {
        /// <summary>
        /// The policy package in VeriSign libraries. This package is generated from JAXB into POJO's within the folder:
        /// src/Dratavo.CertificateManagement/Implementation/Interop/Symantec/getPolicies/PolicyPackage/*
        /// </summary>
        private const string PolicyPackageNames = "com.verisign.schemas.pkiservices._2009._07.policy";

        /// <summary>
        /// Set once in each constructor and never changed afterwards; all lookups read this object.
        /// </summary>
        private readonly getPoliciesResponse _policyResponse;
        /// <summary>
        /// XML form of the same response, returned as-is by ToString.
        /// </summary>
        private readonly string _policyXml;

        /// <summary>
        /// Uses a serialized policy response to recreate the policy. If any data is missing an exception will be thrown.
        /// </summary>
        /// <param name="response">The response that was received from Symantec</param>
        public SymantecCertificatePolicy(getPoliciesResponse response)
        {
            // The null check runs before serialization, so a null response fails with
            // ArgumentNullException rather than failing inside the serializer.
            _policyResponse = response ?? throw new ArgumentNullException(nameof(response));

            using (var ms = new MemoryStream())
            {
                // The package name is passed as the default XML namespace, the same one the string
                // constructor uses, so XML produced here can be parsed back by that constructor.
                var serializer = new XmlSerializer(typeof(getPoliciesResponse), PolicyPackageNames);
                serializer.Serialize(ms, response);
                // The stream holds UTF-8 bytes, which are decoded here to build the stored XML
                // string.
                _policyXml = Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Uses a serialized policy in XML to recreate the policy. If any data is missing an exception will be thrown.
        /// </summary>
        /// <param name="policyXml">The policy XML string retrieved from the Symantec enrollment portal</param>
        public SymantecCertificatePolicy(string policyXml)
        {
            // Input that fails the blank check is rejected before any parsing is attempted.
            if (policyXml.IsNullOrWhiteSpace())
            {
                throw new ArgumentException(nameof(policyXml));
            }

            try
            {
                // The caller's exact text is kept, so ToString returns it unchanged rather than a
                // reserialized form.
                _policyXml = policyXml;
                var serializer = new XmlSerializer(typeof(getPoliciesResponse), PolicyPackageNames);
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(policyXml)))
                {
                    _policyResponse = (getPoliciesResponse)serializer.Deserialize(ms);
                }
            }
            catch (Exception e)
            {
                // Any parse failure is rethrown as ArgumentException, with the original exception
                // kept as the inner exception.
                throw new ArgumentException(
                    $"Error converting the policy XML string to a JAXB object{e}", e);
            }
        }

        /// <summary>
        /// Gets keyAlgorithm from policy, used by profile edit window
        /// </summary>
        /// <returns></returns>
        public string GetKeyGenAlgorithmFromPolicy(string profileId = null)
        {
            //Gets the key alg string not the OID 1.2.840...
            var selectedPolicy = GetEnrollmentPolicy(profileId);

            // This nullable value is a reference ID into the response's OID table, not the
            // algorithm OID itself, so a missing reference means the policy names no algorithm.
            var encryptAlgOIDFromPolicyAttribute = selectedPolicy.attributes.privateKeyAttributes.algorithmOIDReference;
            if (!encryptAlgOIDFromPolicyAttribute.HasValue)
            {
                return null;
            }

            // Resolves the reference ID to the value of the matching OID table entry.
            var encryptAlgFromOID = _policyResponse.oIDs
                .FirstOrDefault(oid => oid.oIDReferenceID == encryptAlgOIDFromPolicyAttribute.Value)?
                .value;
            
            // A reference that points to no table entry throws, which keeps an inconsistent policy
            // apart from one that names no algorithm.
            if (encryptAlgFromOID == null)
            {
                throw new Exception("Error parsing policy from Symantec");
            }
                

            return encryptAlgFromOID;
        }

        public Dictionary<string, bool> GetAllNameValuePairs(string profileId = null)
        {
            var subjectNames = GetSubjectNameValuePairs(profileId);
            var altSubjectNames = GetAltSubjectNameValuePairs(profileId);
            var otherSubjectNames = GetOtherNameValuePairs(profileId);

            // This is the dictionary GetSubjectNameValuePairs just built; it is changed in place
            // and returned.
            var combinedPolicies = subjectNames;

            //If any fields are present in the altSubjectNames or otherSubjectNames and are not optional, set the value to required
            foreach (var altName in altSubjectNames)
            {
                // Required always wins. If the subject map has "CN" false and the alt map has "CN"
                // true, the result is true. If the subject map has "CN" true and the alt map has
                // "CN" false, it stays true.
                if (combinedPolicies.TryGetValue(altName.Key, out bool isRequired) && isRequired) continue;

                combinedPolicies[altName.Key] = altName.Value;

            }

            foreach (var otherName in otherSubjectNames)
            {
                if (combinedPolicies.TryGetValue(otherName.Key, out bool isRequired) && isRequired) continue;

                combinedPolicies[otherName.Key] = otherName.Value;

            }


            return combinedPolicies;
        }

        public Dictionary<string, bool> GetSubjectNameValuePairs(string profileId = null)
        {
            var nameValuePairs = new Dictionary<string, bool>();

            var selectedPolicy = GetEnrollmentPolicy(profileId);
            var subject = selectedPolicy.attributes;

            if (subject != null)
            {
                if (subject.subjectNameInfo != null)
                {
                    foreach (var attribute in subject.subjectNameInfo.subjectNameAttribute)
                    {
                        foreach (var pair in attribute.subjectNameAttributeNameValuePair)
                        {
                            // Exactly one leading "$" is removed, so "$CN" and "CN" end up under
                            // the same key.
                            var key = pair.attributeNameValue.Value.StartsWith("$")
                                ? pair.attributeNameValue.Value.Substring(1)
                                : pair.attributeNameValue.Value;
                            // The mandatory flag here is read directly, while the other sources
                            // fall back to false when it is null.
                            bool isRequired = pair.attributeNameValue.mandatory;

                            // When a name appears more than once, a true flag is kept and a false
                            // one can be replaced by a later true.
                            if (nameValuePairs.TryGetValue(key, out bool currentValue) && currentValue) continue;


                            nameValuePairs[key] = isRequired;

                        }
                    }
                }

                // The seat ID name is used as-is, without removing a "$".
                if (subject.seatIdInfo != null)
                {
                    var key = subject.seatIdInfo.attributeNameValue.Value;
                    bool isRequired = subject.seatIdInfo.attributeNameValueProperty.mandatory ?? false;

                    // The seat ID is the last step, so returning early gives the same result as
                    // skipping it.
                    if (nameValuePairs.TryGetValue(key, out bool currentValue) && currentValue) return nameValuePairs;

                    nameValuePairs[key] = isRequired;
                }
            }

            return nameValuePairs;
        }

        public Dictionary<string, bool> GetAltSubjectNameValuePairs(string profileId = null)
        {
            var nameValuePairs = new Dictionary<string, bool>();

            var selectedPolicy = GetEnrollmentPolicy(profileId);
            var subject = selectedPolicy.attributes;

            // A null or empty extension list yields an empty dictionary.
            if (subject != null && (subject.extensions != null && subject.extensions.Any()))
            {
                foreach (var extension in subject.extensions)
                {
                    foreach (var item in extension.extensionSyntax.Items)
                    {
                        var key = item.attributeNameValue.Value.StartsWith("$")
                            ? item.attributeNameValue.Value.Substring(1)
                            : item.attributeNameValue.Value;
                        // A mandatory flag that is null counts as optional.
                        bool isRequired = item.attributeNameValueProperty.mandatory ?? false;

                        if (nameValuePairs.TryGetValue(key, out bool currentValue) && currentValue) continue;

                        nameValuePairs[key] = isRequired;
                    }
                }
            }

            return nameValuePairs;
        }

        public Dictionary<string, bool> GetOtherNameValuePairs(string profileId = null)
        {
            var nameValuePairs = new Dictionary<string, bool>();

            var selectedPolicy = GetEnrollmentPolicy(profileId);
            // The null-conditional chain gives an empty dictionary when the attributes or the
            // system info are absent.
            var systemInfo = selectedPolicy.attributes?.systemInfo;

            var searchCertData = systemInfo?.searchCertificateData;
            if (searchCertData != null)
            {
                foreach (var item in searchCertData)
                {
                    var key = item.attributeNameValue.Value.StartsWith("$")
                        ? item.attributeNameValue.Value.Substring(1)
                        : item.attributeNameValue.Value;
                    bool isRequired = item.attributeNameValueProperty.mandatory ?? false;

                    // Uses the same duplicate rule as the other sources: once a key is required it
                    // stays required.
                    if (nameValuePairs.TryGetValue(key, out bool currentValue) && currentValue) continue;
                    nameValuePairs[key] = isRequired;
                }
            }

            return nameValuePairs;
        }

        public bool IsKeyEscrowProfile(string profileOid = null)
        {            
            // There are no null checks on this chain, so every level from attributes down to
            // keyEscrowPolicy must be present.
            return GetEnrollmentPolicy(profileOid)
                .attributes
                .privateKeyAttributes
                .keyEscrowPolicy
                .keyEscrowEnabled;
        }

        public bool IsEnterpriseKeyEscrowProfile(string profileOid = null)
        {
            var keyEscrowType = GetEnrollmentPolicy(profileOid)
                .attributes
                .privateKeyAttributes
                .keyEscrowPolicy
                .keyEscrowDeploymentMode;

            // The comparison ignores case, and because Equals is called on the literal, a null
            // deployment mode returns false instead of throwing.
            return "ENTERPRISE".Equals(keyEscrowType, StringComparison.OrdinalIgnoreCase);
        }

        public int GetKeySize(string profileOid = null)
        {
            var selectedPolicy = GetEnrollmentPolicy(profileOid);

            // Reads the key size from the selected policy's private key attributes without any
            // checking.
            return selectedPolicy.attributes.privateKeyAttributes.keysize;
        }

        public long GetRenewalPeriodDays(string profileOid = null)
        {
            var selectedPolicy = GetEnrollmentPolicy(profileOid);
            // Reads the renewal period, in days, from the selected policy's certificate validity.
            return selectedPolicy.attributes.certificateValidity.renewalPeriodDays;
        }

        public override string ToString()
        {
            // Returns the stored XML, which is either the caller's original string or the
            // serialized response.
            return _policyXml;
        }


        private CertificateEnrollmentPolicy GetEnrollmentPolicy(string profileOid = null)
        {
            // A policy matches when its policyOIDReference points to an OID table entry whose
            // value equals profileOid. Single throws if no policy matches, and also if more than
            // one does.
            if (!profileOid.IsNullOrWhiteSpace())
            {
                return _policyResponse.response.policies.Single(p => _policyResponse.oIDs.Any(o =>
                    o.oIDReferenceID == p.policyOIDReference && o.value == profileOid));
            }

            // With no profile given, the first policy is used, and First throws if the policy list
            // is empty.
            return _policyResponse.response.policies.First();
        }

        private string GetPolicyAsString(getPoliciesResponse response)
        {
            // Fails at once on null, before any serialization work begins.
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            string resultXml;
            using (var ms = new MemoryStream())
            {
                // Builds XML with the same serializer and namespace as the response-based
                // constructor, so the output matches what that constructor stores.
                var serializer = new XmlSerializer(typeof(getPoliciesResponse), PolicyPackageNames);
                serializer.Serialize(ms, response);
                resultXml = Encoding.UTF8.GetString(ms.ToArray());
            }

            return resultXml;

        }
    }
}
