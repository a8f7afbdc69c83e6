/*
 * Holds an application enrollment token as an object graph that XmlSerializer maps to and from
 * XML, base64 text or a .aetx provisioning document. The outer class owns one AET instance in
 * Token. The Xml and Base64 properties both go through Serialize and Deserialize, so setting
 * either one replaces Token, and a failed parse leaves Token null. FromAetx parses the
 * provisioning wrapper first, turns its base64 parm back into XML text, and then parses that text
 * as an AET. The nested AET types mirror an XML-DSig Signature element, and Valid checks that an
 * enterprise id and at least one key info entry are present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Dratavo.CompanyHub
{
    public class AppEnrollToken
    {
        /// <summary>
        /// The Signature property below repeats this namespace as a literal in its XmlElement
        /// attribute, so the two must change together.
        /// </summary>
        public const string SignatureNamespace = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>
        /// This constructor takes bool value to initiate loading of default values or not
        /// </summary>
        /// <param name="loadDefaults"></param>
        public AppEnrollToken(bool loadDefaults)
        {
            // With defaults loaded, Token gets the placeholder enterprise id and the sample
            // signature from AET.Loadefaults, which is enough for Valid to return true.
            Token = new AET(loadDefaults);
        }

        /// <summary>
        /// This constructor is being used by the serializer.
        /// </summary>
        public AppEnrollToken()
        {
            // Token starts non-null here. It becomes null only when a later parse fails or a
            // caller assigns null.
            Token = new AET();
        }

        /// <summary>
        /// Determines if the AET is valid for licensing installation packages (EnterpriseId exists).
        /// </summary>
        public bool Valid
        {
            get
            {
                // The links are checked in order, so a token from a failed parse, or one whose XML
                // lacked an EnterpriseId value or KeyInfo entries, gives false instead of
                // throwing. Only presence is checked; the signature value and digest are not
                // examined here.
                return Token != null
                && Token.EnterpriseId != null
                && Token.EnterpriseId.Value != null
                && Token.Signature != null
                && Token.Signature.KeyInfo != null                
                && Token.Signature.KeyInfo.Count > 0;
            }
        }

        public AET Token { get; set; }
        /// <summary>
        /// Each read serializes Token again, so the text reflects the latest changes. A set that
        /// fails to parse leaves Token null rather than throwing.
        /// </summary>
        public string Xml { get { return Serialize(); } set { Deserialize(value); } }
        /// <summary>
        /// The setter decodes the base64 and then runs through the Xml setter. An invalid base64
        /// string throws FormatException from Convert, while invalid XML only sets Token to null.
        /// Because the text is encoded as ASCII, a round trip holds only for ASCII content.
        /// </summary>
        public string Base64 { get { return Convert.ToBase64String(Encoding.ASCII.GetBytes(Xml)); } set { Xml = Encoding.ASCII.GetString(Convert.FromBase64String(value)); } }

        /// <summary>
        /// Transforms the XML into a strong mapping of the class levels.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public T ParseXml<T>(string xml)
        {
            // Every exception from building the serializer or from deserializing is swallowed.
            // Malformed XML, a root element that does not match T, or a null string all return
            // default(T), which is null for the reference types used here.
            try
            {
                // An empty default namespace maps unqualified elements to the types. Members that
                // declare their own namespace are the exception, such as AET.Signature.
                XmlSerializer tokenSerializer = new XmlSerializer(typeof(T), String.Empty);
                using (StringReader stringReader = new StringReader(xml))
                {                                      
                    XmlReader xmlReader = XmlReader.Create(stringReader);
                    var mappedInstance = tokenSerializer.Deserialize(xmlReader);
                    return (T)mappedInstance;
                }
            }
            catch
            {
                return default(T);
            }
        }

        public bool FromAetx(string aetx)
        {
            // XmlSerializer has already base64-decoded the parm's value attribute into Parm.Value
            // by the time this parse returns.
            ProvisioningDocument provDoc = ParseXml<ProvisioningDocument>(aetx);
            if (provDoc != null)
            {
                // The inner characteristic must hold at least one parm, and the first one is taken
                // to carry the AET. XmlValue turns its bytes back into XML text using ASCII.
                string aetAsXml = provDoc.Characteristic.Characteristic.Parm[0].XmlValue;
                Token = ParseXml<AET>(aetAsXml);
            }
            // When the wrapper does not parse, Token keeps its earlier value, so the result then
            // only reports whether that earlier token exists.
            return Token != null;
        }

        public bool Deserialize(string xml)
        {
            // Replaces Token outright. On failure the previous token is discarded and Token
            // becomes null.
            Token = ParseXml<AET>(xml);
            return Token != null;
        }

        /// <summary>
        /// Writes Token with no XML declaration and no indentation, so the output is a single line
        /// that begins at the AET element.
        /// </summary>
        public string Serialize()
        {
            //Serialize the AET as an XML
            XmlSerializer aetXml = new XmlSerializer(typeof(AET), String.Empty);

            //Set the desired Namespaces on the XML (the Signature namespace http://www.w3.org/2000/09/xmldsig#" is defined on the Signature Object)
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding the
            // xsi and xsd namespace declarations to the root element.
            ns.Add(String.Empty, String.Empty);
            
            //Serialize and trim off the non-sig whitespace
            using (StringWriter sWriter = new StringWriter())
            {

                // Only whitespace that is already inside string values survives, such as the
                // single-space defaults of SignatureValue and DigestValue.
                var writer = XmlWriter.Create(sWriter, new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = false, NewLineHandling = NewLineHandling.None });

                aetXml.Serialize(writer, Token, ns);
                return sWriter.ToString();
            }
        }

        //NOTE: Public includes for reference as an embedded document, please verify matching the *element names* with MobiControl before changing these names.

        /// <summary>
        /// An Application Enrollment Token (AET) holding the EnterpriseId and its XML signature.
        /// </summary>
        [Serializable]
        [XmlType(TypeName = "AET")]
        public class AET
        {
            /// <summary>
            /// This constructor takes bool value to initiate loading of default values or not
            /// </summary>
            /// <param name="loadDefaults"></param>
            public AET(bool loadDefaults)
            {
                // Both children are created before defaults load, because Loadefaults writes
                // through them without null checks.
                EnterpriseId = new _NameValueParam();
                Signature = new _Signature();
                if (loadDefaults)
                {
                    Loadefaults();
                }
            }

            /// <summary>
            /// Minor server based Serialization helper
            /// </summary>
            public AET()
            {
                // XmlSerializer uses this constructor, so elements missing from parsed XML leave
                // these empty objects in place rather than null.
                EnterpriseId = new _NameValueParam();
                Signature = new _Signature();
            }

            /// <summary>
            /// A unique Identifier relative to the AET for reference upon license activation.
            /// </summary>
            public string UniqueID
            {
                get
                {                    
                    // Swaps each '=' of the reference digest for '$'; for example, a digest "abc="
                    // gives "abc$". SignedInfo, Reference and DigestValue must all be non-null.
                    return Signature.SignedInfo.Reference.DigestValue.Replace("=", "$");
                }
            }


            public _NameValueParam EnterpriseId
            {
                get;
                set;
            }

            /// <summary>
            /// Puts the Signature element in the XML-DSig namespace, while EnterpriseId is written
            /// without a namespace.
            /// </summary>
            [XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
            public _Signature Signature { get; set; }

            /// <summary>
            /// Overwrites every signature field with fixed sample values and sets a placeholder
            /// enterprise id. The lists are cleared first, so repeated calls leave one transform
            /// and two X509Data entries instead of adding more.
            /// </summary>
            public void Loadefaults()
            {
                EnterpriseId.Value = "ENTERPRISE_ID_PLACEHOLDER";

                Signature.SignedInfo.CanonicalizationMethod.Algorithm = @"http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
                Signature.SignedInfo.SignatureMethod.Algorithm = @"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
                // An empty URI refers to the whole containing document, which pairs with the
                // enveloped-signature transform added next.
                Signature.SignedInfo.Reference.URI = string.Empty;
                Signature.SignedInfo.Reference.Transforms.Clear();
                Signature.SignedInfo.Reference.Transforms.Add(new _Algorithm()
                    {
                        Algorithm = @"http://www.w3.org/2000/09/xmldsig#enveloped-signature"
                    });
                Signature.SignedInfo.Reference.DigestMethod.Algorithm = @"http://www.w3.org/2001/04/xmlenc#sha256";
                Signature.SignedInfo.Reference.DigestValue = "cTboiaYM1YOuL/AOmWEokNqOgrXGF3ZbpDqppdjzSTw=";
                Signature.SignatureValue = "IguBbn45kQSE/MxyezfpHuKahQgLO8wdzdnIjeQmDtUE1fo09s7VqecEzQOMS//erO+kqBmIE3NlNKcfdDB79r4EnrOkqvqg05q2LOo6/t12PNBtY/1nfG1KSm5y3kRuVgrb8saFA1d+pcLDAzCt8G5t9ibZpT15H4f1sii3myfqYpMkx7iQzOqtzLblbPjj5UrHlM06m2nxXrFPp4psj8eOwNogrkcyMioJVHgZjNFZLc6mt+vpU2YRQbtTiWM20RYe9kR/mlm3sWueW2g/1/yKzej2g8qHX0vPOT08+Qwi50smbkoBLk54yAa+C/HL9SnW41kMjMsycg9NpvPrLg==";
                Signature.KeyInfo.Clear();
                Signature.KeyInfo.Add(new _X509Data()
                    {
                        X509SubjectName = @"CA",
                        X509Certificate = @"MIIESDCCAzCgAwIBAgIQMf274oM4AD9/KOYWYBX0zjANBgkqhkiG9w0BAQsFADBkMQswCQYDVQQGEwJVUzEdMBsGA1UEChMUU3ltYW50ZWMgQ29ycG9yYXRpb24xNjA0BgNVBAMTLVN5bWFudGVjIEVudGVycHJpc2UgTW9iaWxlIFJvb3QgZm9yIE1pY3Jvc29mdDAeFw0xMjAzMTUwMDAwMDBaFw0yNzAzMTQyMzU5NTlaMIGSMQswCQYDVQQGEwJVUzEdMBsGA1UEChMUU3ltYW50ZWMgQ29ycG9yYXRpb24xLjAsBgNVBAsTJVdpbmRvd3MgUGhvbmUgRW50ZXJwcmlzZSBBcHBsaWNhdGlvbnMxNDAyBgNVBAMTK1N5bWFudGVjIEVudGVycHJpc2UgTW9iaWxlIENBIGZvciBNaWNyb3NvZnQwggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQCyaUlM3UKQmP6qyG7p3H5n8t1zgopaQC+15eBXCiGWeRPzR34YVxzo80RYYi0rf0KtO9fk5em97eL4czQOhUPMq+wt9t0LDDf0BpS79YW+CvHVpk3BhyDe6Lj/LiBRIf6Ec+EGc1sa//85Q5yIqOTd1NQAbAcZ1x9G925kdXKn3j6T57j5a+5yPBx9zZ4JsBvm+sAzJr437ychk+jpwpN5BLLWF2GKnEFXlcJYPbeoIyIfFqkw1aJPTgurk0XJgVIWZj3TMHtw+rk4tH10b0NelpRZFwa/48sVfLq5oPHKfi4SkR6fr4bAfjCdugJr8by4yi/wqYEF2n3T2b+2pdklAgMBAAGjgcYwgcMwEgYDVR0TAQH/BAgwBgEB/wIBADBFBgNVHR8EPjA8MDqgOKA2hjRodHRwOi8vY3JsLmdlb3RydXN0LmNvbS9jcmxzL21zZnRlbnRtb2JpbGVyb290Y2EuY3JsMBYGA1UdJQQPMA0GC2CGSAGG+EUBCDQBMA4GA1UdDwEB/wQEAwIBBjAdBgNVHQ4EFgQUXCpkG1kSDupwgCEUOFKtCMnploAwHwYDVR0jBBgwFoAUTezfJgbcJBDAtpn01znHbxn4JigwDQYJKoZIhvcNAQELBQADggEBADxWGdU0ytzNwfYlHf3/+L3hbBMdmWNsg6KAKjCBv8kgvH97oLWe15sMfHmQ4j9eQ+02iuZEWQQSFYWLSwH1NnVlzH+S305xlQeMQDUlU1lhdjNyJWbQeGBt8VYkOICM9/ZTvnr2mXuZlTtxxq8We8Y52+eZ+F5Gd+J0HbfdbawaXUaqx/QgCwzM38qoiBWxwbPetWnO78xc2geb7R30bkxSQrLM4ETcSjxHop0h/IAWUeHHpxwcomZKy75uPIe/2eNvmpVKoGDoJI8pzbSNh6C1LK1Fyd3kaxbAVJpeKpUIJOJkDno34loa9+YkPQsVHF26MUKCPQ0v1u7j4f5Ww4s="
                    });
                // X509SubjectName stays null for this entry, so XmlSerializer omits its element
                // when writing.
                Signature.KeyInfo.Add(new _X509Data()
                    {
                        X509SubjectName = null,
                        X509Certificate = @"MIIEDDCCAvSgAwIBAgIBUzANBgkqhkiG9w0BAQsFADCBkjELMAkGA1UEBhMCVVMxHTAbBgNVBAoTFFN5bWFudGVjIENvcnBvcmF0aW9uMS4wLAYDVQQLEyVXaW5kb3dzIFBob25lIEVudGVycHJpc2UgQXBwbGljYXRpb25zMTQwMgYDVQQDEytTeW1hbnRlYyBFbnRlcnByaXNlIE1vYmlsZSBDQSBmb3IgTWljcm9zb2Z0MB4XDTEzMDEwNzIxNTUwNloXDTE0MDExMTA4NDQ0M1owNzENMAsGA1UECxMEU09USTENMAsGA1UEAxMEU09USTEXMBUGCgmSJomT8ixkAQETBzY3Nzg5MzUwggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQDFQVbWHLvV8MP8SvpWBAp5133q6okk1rtxOVWVwOI4J1mu67lmpXkU+c2QwYiXyPVAwNtOxdB8AsgqXGbxwcO0aE0iaDHqd6zAK0uTrYgmMFsz54vICTwuP1HbMB7VbVBcwfZSWX0VZywK7YOzOQwBRS5grnlo8o3j+fnqLR2Jv9bIgJSM2sdB4D7eDLlvAamxZE/2dpWdHIJBMKVkeYCrGYkvxuQgMSOcsblqcyo/77CJihWkfPuuJsINRxEbbu6EpghsBHts/LmKZjO7WLqbEkXQ7klyL9nrJ6w1GUYJjObvBKA3bh9JNAckR3VFyjyUojXcRXJYMhjZ+LDKFkRhAgMBAAGjgcYwgcMwHwYDVR0jBBgwFoAUXCpkG1kSDupwgCEUOFKtCMnploAwDgYDVR0PAQH/BAQDAgeAMCAGA1UdJQQZMBcGCCsGAQUFBwMDBgtghkgBhvhFAQg0ATBBBgNVHR8EOjA4MDagNKAyhjBodHRwOi8vY3JsLmdlb3RydXN0LmNvbS9jcmxzL21zZnRlbnRtb2JpbGVjYS5jcmwwDAYDVR0TAQH/BAIwADAdBgNVHQ4EFgQU4NECbBUrx8QfIxk3AmrwIVnsCKcwDQYJKoZIhvcNAQELBQADggEBAAlf0VV/X/n1J6/OveUTCyTIF2tfxfA/NIqAXw+Soh8ocOpAE+a87ARmlqMwZTcLqnHnLmNL/4gv5Ya5pU+2u4LYlSmnMR4aUi5coiVc0Rbp1gJvGmBM5BHz6+KjC5JCK7Qf5EaVXKs/Hc1gJ5lxoi919wOshTWMT17AvRiDQLoZ+PpIUEopf5FFf58T/j4I1OyJ1MSOT6BZVtyjxCNLnyTMO3dSzWNdexWsoVn40SJ7XPfFwvzMYME+KM3oeEAz1fzr+3aF0yEufxD8mDoliIQyQvr86nKjcoou5nt9f2/g1L5XrZpMn8W79D7el7wYxehdTsIRhLaND/NKTx11u2o="
                    });
            }

            public class _Signature
            {
                public _Signature()
                {
                    SignedInfo = new _SignedInfo();
                    // Set to a single space rather than null, so the SignatureValue element is
                    // written even before a real value is assigned.
                    SignatureValue = " ";
                    KeyInfo = new List<_X509Data>();
                }

                public _SignedInfo SignedInfo { get; set; }

                public string SignatureValue { get; set; }

                /// <summary>
                /// Written as one KeyInfo element that wraps an X509Data element for each list
                /// entry. Valid needs at least one entry.
                /// </summary>
                [XmlArray(ElementName = "KeyInfo"), XmlArrayItem(ElementName = "X509Data")]
                public List<_X509Data> KeyInfo { get; set; }
            }

            public class _X509Data
            {
                public _X509Data()
                {
                    
                }

                public string X509SubjectName { get; set; }
                public string X509Certificate { get; set; }
            }

            public class _Reference
            {
                public _Reference()
                {
                    // An empty string rather than null, so the URI attribute is still written, as
                    // URI="".
                    URI = string.Empty;
                    Transforms = new List<_Algorithm>();
                    DigestMethod = new _Algorithm();
                    // Like SignatureValue, it is non-null so the element is always written. With
                    // this default, UniqueID returns a single space.
                    DigestValue = " ";
                }

                [XmlAttribute]
                public string URI { get; set; }

                /// <summary>
                /// Written as a Transforms element with one Transform child for each algorithm in
                /// the list.
                /// </summary>
                [XmlArray(ElementName = "Transforms"), XmlArrayItem(ElementName = "Transform")]
                public List<_Algorithm> Transforms { get; set; }

                public _Algorithm DigestMethod { get; set; }

                public string DigestValue { get; set; }
            }

            public class _SignedInfo
            {
                public _SignedInfo()
                {
                    CanonicalizationMethod = new _Algorithm();
                    SignatureMethod = new _Algorithm();
                    Reference = new _Reference();
                }

                public _Algorithm CanonicalizationMethod { get; set; }
                public _Algorithm SignatureMethod { get; set; }
                public _Reference Reference { get; set; }
            }

            /// <summary>
            /// Reusable class for Name/Value Pairs where both are Attributes.
            /// </summary>
            public class _NameValueParam
            {

                /// <summary>
                /// Neither attribute has a default, so both start null. AET.Valid and
                /// AppStoreParameters.EnterpriseConfigured depend on Value being set.
                /// </summary>
                [XmlAttribute]
                public string Name { get; set; }

                [XmlAttribute]
                public string Value { get; set; }
            }

            public class _Algorithm
            {
                public _Algorithm()
                {
                    // Empty rather than null, so an Algorithm attribute is written even when no
                    // algorithm has been set.
                    Algorithm = string.Empty;
                }
                /// <summary>
                /// This attribute is essentially (1 of n) where n = each kind of "Algorithm" we have as an element
                /// </summary>
                [XmlAttribute("Algorithm")]
                public string Algorithm { get; set; }
            }
        }

        //Provisioning document (.aetx) that carries the AET as a base64 parameter.
        [Serializable]
        [XmlType(TypeName = "wap-provisioningdoc")]
        public class ProvisioningDocument
        {
            /// <summary>
            /// Builds the full nesting that FromAetx walks: an outer characteristic holding an
            /// inner characteristic with an empty parm list.
            /// </summary>
            public ProvisioningDocument()
            {
                Characteristic = new Outercharacteristics();
                
            }

            [XmlElement("characteristic")]
            public Outercharacteristics Characteristic
            {
                get;
                set;
            }

            [XmlType(TypeName = "characteristic")]
            public class Outercharacteristics
            {
                public Outercharacteristics()
                {
                    Type = string.Empty;
                    Characteristic = new Innercharacteristics();
                }

                [XmlAttribute("type")]
                public string Type
                {
                    get;
                    set;
                }

                /// <summary>
                /// Both levels map to elements named characteristic. They differ only in that the
                /// inner type holds the parm list.
                /// </summary>
                [XmlElement("characteristic")]
                public Innercharacteristics Characteristic
                {
                    get;
                    set;
                }
            }

            public class Innercharacteristics
            {
                public Innercharacteristics()
                {
                    Type = string.Empty;
                    Parm = new List<Parm>();
                }

                [XmlAttribute("type")]
                public string Type
                {
                    get;
                    set;
                }

                /// <summary>
                /// Each parm element becomes one list entry, and FromAetx reads only the first.
                /// </summary>
                [XmlElement(ElementName = "parm")]
                public List<Parm> Parm
                {
                    get;
                    set;
                }
            }

            public class Parm
            {
                public Parm()
                {
                    DataType = Name = string.Empty;
                }

                [XmlAttribute("datatype")]
                public string DataType
                {
                    get;
                    set;
                }

                [XmlAttribute("name")]
                public string Name
                {
                    get;
                    set;
                }

                /// <summary>
                /// XmlSerializer base64-decodes this attribute into bytes when reading and encodes
                /// it back to base64 when writing.
                /// </summary>
                [XmlAttribute("value", DataType = "base64Binary")]
                public Byte[] Value
                {
                    get;
                    set;
                }

                [XmlIgnore]
                public string XmlValue
                {
                    // Value must be set before reading, because Encoding.GetString throws
                    // ArgumentNullException for a null array.
                    get { return Encoding.ASCII.GetString(Value); }
                    set { Value = Encoding.ASCII.GetBytes(value); }
                }
            }
        }
    }
}
