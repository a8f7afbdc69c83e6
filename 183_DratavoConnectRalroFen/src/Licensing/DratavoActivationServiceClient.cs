/*
 * Gets license details either from a remote activation service or from the text of a license file,
 * checks a signature over the license payload, and maps the result into a LicenseInformation
 * object. The online path sends installation data to the service. The offline path detects one of
 * two file formats by substring and passes the text either to an XML-node reader or to a two-stage
 * DataContract deserializer. Every signature check goes through VerifyStringSignature, which tries
 * an RSA check first and then a legacy check. Instances hold only the injected service proxy and
 * share a static logger, so no state carries over between calls.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Serilog;
using Dratavo.Connect.RalroFen.ActivationService;
using Dratavo.TelnoNex.DraveNia;
using LicenseData = Dratavo.TelnoNex.DraveNia.ActivationService.LicenseData;
using McInstallationData = Dratavo.Connect.RalroFen.ActivationService.McInstallationData;

namespace Dratavo.Connect.RalroFen.Licensing
{
    /// <summary>
    /// The online methods depend on the injected service. The file-parsing work is done by static
    /// helpers reached through the public TryParseLicenseFile entry point.
    /// </summary>
    public class DratavoActivationServiceClient : IDratavoActivationServiceClient
    {
        /// <summary>
        /// The logger is tagged with this class as its source context, so its messages can be
        /// filtered by type. Because it is static, all instances share it.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Both online methods use this proxy. It is stored as given, so a null passed to the
        /// constructor only shows up as a NullReferenceException on the first online call.
        /// </summary>
        private readonly IActivationService activationService;

        #region Constructors

        public DratavoActivationServiceClient(IActivationService activationService)
        {
            this.activationService = activationService;
        }

        #endregion

        

        #region Public Methods
         /// <summary>
         /// Asks the service for a signed license payload and throws InvalidDataException if the
         /// signature does not verify. Otherwise it deserializes the payload and copies its fields
         /// into a new LicenseInformation.
         /// </summary>
         public async Task<LicenseInformation> GetLicenseInformationAsync(string registrationCode, string installationId, string productVersion)
        {
            // Only these three members are filled in. The other McInstallationData members keep
            // their defaults: null for strings and zero for ints.
            var mcInstallationData = new McInstallationData
            {
                RegistrationCode = registrationCode,
                InstallationId = installationId,
                ProductVersion = productVersion
            };

            // ConfigureAwait(false) lets the rest of the method resume on a thread-pool thread
            // instead of the caller's captured context. Nothing after this point needs that
            // context.
            var signedData = await activationService.GetLicenseDataAsync(mcInstallationData).ConfigureAwait(false);
            // The check runs on the raw Data string before any deserialization, so a payload whose
            // signature fails is never parsed. The failure is logged and then thrown, so callers
            // see an exception rather than a null result.
            if (!VerifyStringSignature(signedData.Data, signedData.Signature))
            {
                Log.Error("License data received from activation service has an invalid signature");
                throw new InvalidDataException("License data received from activation service has an invalid signature");
            }
            // Data holds the serialized LicenseData XML as a string. DataContractSerializer reads
            // from a stream, so the string is re-encoded as UTF-8 bytes.
            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(signedData.Data)))
            {
                // This fully qualified type is the same LicenseData that the alias at the top of
                // the file names.
                var serializer = new DataContractSerializer(typeof(Dratavo.TelnoNex.DraveNia.ActivationService.LicenseData));
                var sLicenseData = (Dratavo.TelnoNex.DraveNia.ActivationService.LicenseData)serializer.ReadObject(memoryStream);
                // Fields are copied one by one. A member added to LicenseData or
                // LicenseInformation is not carried over unless it is listed here and in the
                // matching copy in TryParseSignedDataLicenseFile.
                var licenseInformation = new LicenseInformation
                {
                    ActivationId = sLicenseData.ActivationId,
                    AndroidDeviceLicenses = sLicenseData.AndroidDeviceLicenses,
                    BlackBerryDeviceLicenses = sLicenseData.BlackBerryDeviceLicenses,
                    ClearReportsLicense = sLicenseData.ClearReportsLicense,
                    DecommissionDate = sLicenseData.DecommissionDate,
                    DeliveryDate = sLicenseData.DeliveryDate,
                    DesktopDeviceLicenses = sLicenseData.DesktopDeviceLicenses,
                    DeviceLicenses = sLicenseData.DeviceLicenses,
                    HubScannerDeviceLicenses = sLicenseData.HubScannerDeviceLicenses,
                    InstallationId = sLicenseData.InstallationId,
                    IosDeviceLicenses = sLicenseData.IosDeviceLicenses,
                    IsSubscription = sLicenseData.IsSubscription,
                    IsTrial = sLicenseData.IsTrial,
                    LanguageCode = sLicenseData.LanguageCode,
                    LinuxDeviceLicenses = sLicenseData.LinuxDeviceLicenses,
                    MaxDevicesPerUserLicense = sLicenseData.MaxDevicesPerUserLicense,
                    MaxProductVersion = sLicenseData.MaxProductVersion,
                    PremiumDeviceLicenses = sLicenseData.PremiumDeviceLicenses,
                    PrinterDeviceLicenses = sLicenseData.PrinterDeviceLicenses,
                    ProductId = sLicenseData.ProductId,
                    RegistrationCode = sLicenseData.RegistrationCode,
                    ScannerDeviceLicenses = sLicenseData.ScannerDeviceLicenses,
                    ServerLicenses = sLicenseData.ServerLicenses,
                    ServiceExpDate = sLicenseData.ServiceExpDate,
                    UserLicenses = sLicenseData.UserLicenses,
                    UniqueId = sLicenseData.UniqueId,
                    WindowsPhoneDeviceLicenses = sLicenseData.WindowsPhoneDeviceLicenses,
                    SFAssetReferenceId = sLicenseData.SFAssetReferenceId
                };
                return licenseInformation;
            }
        }
        /// <summary>
        /// Requests a typed License object from the service and maps it into LicenseInformation.
        /// The service returns an object rather than an XML string, so there is nothing to
        /// deserialize here.
        /// </summary>
        public async Task<LicenseInformation> RegisterLicenseAsync(string registrationCode, string installationId, string productVersion)
        {
            var mcInstallationData = new McInstallationData
            {
                RegistrationCode = registrationCode,
                InstallationId = installationId,
                ProductVersion = productVersion
            };
            // This await has no ConfigureAwait, so the continuation resumes on the caller's
            // captured context if one exists.
            var license = await activationService.GetLicenseAsync(mcInstallationData);
            // License has no ClearReportsLicense member, so that property of the result keeps its
            // default value. Signature, SupportType, RtlsTenantId and the LicenseKey members of
            // License are not copied.
            var licenseInformation = new LicenseInformation
                                     {
                                         ActivationId = license.ActivationId,
                                         AndroidDeviceLicenses = license.AndroidDeviceLicenses,
                                         BlackBerryDeviceLicenses = license.BlackBerryDeviceLicenses,
                                         DecommissionDate = license.DecommissionDate,
                                         DeliveryDate = license.DeliveryDate,
                                         DesktopDeviceLicenses = license.DesktopDeviceLicenses,
                                         DeviceLicenses = license.DeviceLicenses,
                                         HubScannerDeviceLicenses = license.HubScannerDeviceLicenses,
                                         InstallationId = license.InstallationId,
                                         IosDeviceLicenses = license.IosDeviceLicenses,
                                         IsSubscription = license.IsSubscription,
                                         IsTrial = license.IsTrial,
                                         LanguageCode = license.LanguageCode,
                                         LinuxDeviceLicenses = license.LinuxDeviceLicenses,
                                         MaxDevicesPerUserLicense = license.MaxDevicesPerUserLicense,
                                         MaxProductVersion = license.MaxProductVersion,
                                         PremiumDeviceLicenses = license.PremiumDeviceLicenses,
                                         PrinterDeviceLicenses = license.PrinterDeviceLicenses,
                                         ProductId = license.ProductId,
                                         RegistrationCode = license.RegistrationCode,
                                         ScannerDeviceLicenses = license.ScannerDeviceLicenses,
                                         ServerLicenses = license.ServerLicenses,
                                         ServiceExpDate = license.ServiceExpDate,
                                         UserLicenses = license.UserLicenses,
                                         UniqueId = license.UniqueId,
                                         WindowsPhoneDeviceLicenses = license.WindowsPhoneDeviceLicenses,
                                         SFAssetReferenceId = license.SFAssetReferenceId
                                     };
            return licenseInformation;
        }

        /// <summary>
        /// Picks a parser by looking for a marker substring anywhere in the text, not by reading
        /// the root element. Text containing neither marker gives false and a null output. The
        /// SignedData test runs first, so text that contains both markers goes to the SignedData
        /// parser. A null argument throws at the first Contains call.
        /// </summary>
        public bool TryParseLicenseFile(string licenseFileData, out LicenseInformation licenseInformation)
        {
            if (licenseFileData.Contains("SignedData"))
            {
                Log.Debug("Detected SignedData license format");
                return TryParseSignedDataLicenseFile(licenseFileData, out licenseInformation);
            }

            // This test is reached only when the SignedData marker is absent.
            if (licenseFileData.Contains("MCActivation"))
            {
                Log.Debug("Detected MCActivation license format");
                return TryParseMcActivationLicenseFile(licenseFileData, out licenseInformation);
            }
            Log.Error("Can't parse unknown license format");
            licenseInformation = null;
            return false;
        }

        /// <summary>
        /// Loads the text as XML and finds the LicenseAttributes child under the MCActivation root.
        /// It verifies the Signature sibling against that child and then reads each field from a
        /// child element of LicenseAttributes. Any exception inside, including XML syntax errors
        /// and failed number, date, bool or Guid parses, is logged and turned into a false return
        /// with a null output.
        /// </summary>
        private static bool TryParseMcActivationLicenseFile(string licenseFileData, out LicenseInformation licenseInformation)
        {
            try
            {
                var xmlDocument = new XmlDocument();
                var licenseDocumentStream = new StringReader(licenseFileData);
                // Prohibit makes the reader throw on any DOCTYPE declaration, and the catch below
                // turns that into a false result. Entity declarations in the file are therefore
                // never expanded.
                var settings = new XmlReaderSettings
                               {
                                   DtdProcessing = DtdProcessing.Prohibit
                               };
                using (var xmlReader = XmlReader.Create(licenseDocumentStream, settings))
                {
                    xmlDocument.Load(xmlReader);
                    // This absolute XPath requires the document element to be named exactly
                    // MCActivation. A root with a different name gives null here, even though the
                    // substring test in TryParseLicenseFile passed.
                    var rootNode = xmlDocument.SelectSingleNode("/MCActivation");
                    if (rootNode == null)
                    {
                        Log.Error("Can't find MCActivation node in license XML");
                        licenseInformation = null;
                        return false;
                    }
                    // This relative XPath only finds a direct child of the root element.
                    var licenseAttributesNode = rootNode.SelectSingleNode("LicenseAttributes");
                    if (licenseAttributesNode == null)
                    {
                        Log.Error("Can't find LicenseAttributes node in license XML");
                        licenseInformation = null;
                        return false;
                    }

                    // The signature is verified before any field is read, so values from a file
                    // whose signature fails are never returned.
                    if (!VerifyMcActivationSignature(licenseAttributesNode, rootNode))
                    {
                        Log.Error("License has an invalid signature");
                        licenseInformation = null;
                        return false;
                    }

                    // When an element is missing, the helpers return fallbacks: -1 for ints, false
                    // for bools, DateTime.MinValue for dates and null for strings. InstallationId
                    // has no fallback. If its element is missing, Guid.Parse receives null and
                    // throws, and the catch turns that into false. For example, a file with no
                    // UserLicenses element gives UserLicenses = -1.
                    licenseInformation = new LicenseInformation
                                         {
                                             ActivationId = GetIntFromNode(licenseAttributesNode, "ActivationId"),
                                             AndroidDeviceLicenses = GetIntFromNode(licenseAttributesNode, "AndroidDeviceLicenses"),
                                             BlackBerryDeviceLicenses = GetIntFromNode(licenseAttributesNode, "BlackBerryDeviceLicenses"),
                                             ClearReportsLicense = GetStringFromNode(licenseAttributesNode, "ClearReportsLicense"),
                                             DecommissionDate = GetDateTimeFromNode(licenseAttributesNode, "DecommissionDate"),
                                             DeliveryDate = GetDateTimeFromNode(licenseAttributesNode, "DeliveryDate"),
                                             DesktopDeviceLicenses = GetIntFromNode(licenseAttributesNode, "DesktopDeviceLicenses"),
                                             DeviceLicenses = GetIntFromNode(licenseAttributesNode, "DeviceLicenses"),
                                             HubScannerDeviceLicenses = GetIntFromNode(licenseAttributesNode, "HubScannerDeviceLicenses"),
                                             InstallationId = Guid.Parse(GetStringFromNode(licenseAttributesNode, "InstallationId")),
                                             IosDeviceLicenses = GetIntFromNode(licenseAttributesNode, "IosDeviceLicenses"),
                                             IsSubscription = GetBoolFromNode(licenseAttributesNode, "IsSubscription"),
                                             IsTrial = GetBoolFromNode(licenseAttributesNode, "IsTrial"),
                                             LanguageCode = GetIntFromNode(licenseAttributesNode, "LanguageCode"),
                                             LinuxDeviceLicenses = GetIntFromNode(licenseAttributesNode, "LinuxDeviceLicenses"),
                                             MaxDevicesPerUserLicense = GetIntFromNode(licenseAttributesNode, "MaxDevicesPerUserLicense"),
                                             MaxProductVersion = GetIntFromNode(licenseAttributesNode, "MaxProductVersion"),
                                             PremiumDeviceLicenses = GetIntFromNode(licenseAttributesNode, "PremiumDeviceLicenses"),
                                             PrinterDeviceLicenses = GetIntFromNode(licenseAttributesNode, "PrinterDeviceLicenses"),
                                             ProductId = GetIntFromNode(licenseAttributesNode, "ProductId"),
                                             RegistrationCode = GetStringFromNode(licenseAttributesNode, "RegistrationCode"),
                                             ScannerDeviceLicenses = GetIntFromNode(licenseAttributesNode, "ScannerDeviceLicenses"),
                                             ServerLicenses = GetIntFromNode(licenseAttributesNode, "ServerLicenses"),
                                             ServiceExpDate = GetDateTimeFromNode(licenseAttributesNode, "ServiceExpDate"),
                                             UserLicenses = GetIntFromNode(licenseAttributesNode, "UserLicenses"),
                                             UniqueId = GetIntFromNode(licenseAttributesNode, "UniqueId"),
                                             WindowsPhoneDeviceLicenses = GetIntFromNode(licenseAttributesNode, "WindowsPhoneDeviceLicenses"),
                                             SFAssetReferenceId = GetStringFromNode(licenseAttributesNode, "SFAssetReferenceId")
                                         };
                    // This is logged only after every field has parsed without throwing.
                    Log.Information("MCActivation license file parsed successfully");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured when parsing license attributes");
                licenseInformation = null;
                return false;
            }
        }

        /// <summary>
        /// Returns false when the root has no Signature child. Otherwise it checks the signature
        /// text against the markup of the LicenseAttributes element.
        /// </summary>
        private static bool VerifyMcActivationSignature(XmlNode licenseAttributesNode, XmlNode rootNode)
        {
            // OuterXml includes the start and end tags of LicenseAttributes, not just its
            // contents. The checked text is therefore the whole element as XmlDocument
            // re-serializes it after loading, so any change to how the document is loaded, such as
            // whitespace handling, changes this string.
            var licenseAttributes = licenseAttributesNode.OuterXml;
            var signatureNode = rootNode.SelectSingleNode("Signature");
            if (signatureNode == null)
                return false;
            // InnerText joins all text under Signature, so any whitespace inside the element
            // becomes part of the signature string.
            var signature = signatureNode.InnerText;
            return VerifyStringSignature(licenseAttributes, signature);
        }

        /// <summary>
        /// Returns null when no child with that name exists. An element that exists but is empty
        /// returns an empty string, which the typed helpers then pass on to their Parse calls.
        /// </summary>
        private static string GetStringFromNode(XmlNode nodeParent, string nodeName)
        {
            return nodeParent.SelectSingleNode(nodeName)?.InnerText;
        }

        /// <summary>
        /// A missing element maps to -1, which keeps it apart from an explicit 0. A present but
        /// non-numeric or out-of-range value makes int.Parse throw. For example,
        /// &lt;ServerLicenses&gt;5&lt;/ServerLicenses&gt; gives 5, no element gives -1, and the
        /// text abc throws.
        /// </summary>
        private static int GetIntFromNode(XmlNode nodeParent, string nodeName)
        {
            string value = GetStringFromNode(nodeParent, nodeName);
            if (value == null)
                return -1;
            return int.Parse(value);
        }

        /// <summary>
        /// bool.Parse accepts only True or False, in any letter case and with surrounding
        /// whitespace. Values such as 1 or yes throw.
        /// </summary>
        private static bool GetBoolFromNode(XmlNode nodeParent, string nodeName)
        {
            string value = GetStringFromNode(nodeParent, nodeName);
            if (value == null)
                return false;
            return bool.Parse(value);
        }

        /// <summary>
        /// DateTime.Parse uses the current culture, so a string with an ambiguous day and month
        /// order can be read differently on machines with different culture settings.
        /// </summary>
        private static DateTime GetDateTimeFromNode(XmlNode nodeParent, string nodeName)
        {
            string value = GetStringFromNode(nodeParent, nodeName);
            if (value == null)
                return DateTime.MinValue;
            return DateTime.Parse(value);
        }

        /// <summary>
        /// Deserializes the outer SignedData envelope and verifies Data against Signature. It then
        /// deserializes Data itself as LicenseData and copies its fields. A signature failure
        /// returns false with a null output. Deserialization errors are not caught here, so they
        /// leave TryParseLicenseFile as exceptions.
        /// </summary>
        private static bool TryParseSignedDataLicenseFile(string licenseFileData, out LicenseInformation licenseInformation)
        {
            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(licenseFileData)))
            {
                // The root element name and namespace in the file must match the SignedData data
                // contract, or ReadObject throws.
                var serializer = new DataContractSerializer(typeof(SignedData));
                var signedData = (SignedData)serializer.ReadObject(memoryStream);
                if (!VerifyStringSignature(signedData.Data, signedData.Signature))
                {
                    licenseInformation = null;
                    return false;
                }

                // The envelope's Data member is itself an XML document held as a string. It is
                // encoded back to UTF-8 bytes for a second ReadObject call.
                using (var memoryStreamData = new MemoryStream(Encoding.UTF8.GetBytes(signedData.Data)))
                {
                    var serializerData = new DataContractSerializer(typeof(LicenseData));
                    var sLicenseData = (LicenseData)serializerData.ReadObject(memoryStreamData);
                    // This is the same field mapping as in GetLicenseInformationAsync, and the two
                    // lists must be kept in step.
                    licenseInformation = new LicenseInformation
                                         {
                                             ActivationId = sLicenseData.ActivationId,
                                             AndroidDeviceLicenses = sLicenseData.AndroidDeviceLicenses,
                                             BlackBerryDeviceLicenses = sLicenseData.BlackBerryDeviceLicenses,
                                             ClearReportsLicense = sLicenseData.ClearReportsLicense,
                                             DecommissionDate = sLicenseData.DecommissionDate,
                                             DeliveryDate = sLicenseData.DeliveryDate,
                                             DesktopDeviceLicenses = sLicenseData.DesktopDeviceLicenses,
                                             DeviceLicenses = sLicenseData.DeviceLicenses,
                                             HubScannerDeviceLicenses = sLicenseData.HubScannerDeviceLicenses,
                                             InstallationId = sLicenseData.InstallationId,
                                             IosDeviceLicenses = sLicenseData.IosDeviceLicenses,
                                             IsSubscription = sLicenseData.IsSubscription,
                                             IsTrial = sLicenseData.IsTrial,
                                             LanguageCode = sLicenseData.LanguageCode,
                                             LinuxDeviceLicenses = sLicenseData.LinuxDeviceLicenses,
                                             MaxDevicesPerUserLicense = sLicenseData.MaxDevicesPerUserLicense,
                                             MaxProductVersion = sLicenseData.MaxProductVersion,
                                             PremiumDeviceLicenses = sLicenseData.PremiumDeviceLicenses,
                                             PrinterDeviceLicenses = sLicenseData.PrinterDeviceLicenses,
                                             ProductId = sLicenseData.ProductId,
                                             RegistrationCode = sLicenseData.RegistrationCode,
                                             ScannerDeviceLicenses = sLicenseData.ScannerDeviceLicenses,
                                             ServerLicenses = sLicenseData.ServerLicenses,
                                             ServiceExpDate = sLicenseData.ServiceExpDate,
                                             UserLicenses = sLicenseData.UserLicenses,
                                             UniqueId = sLicenseData.UniqueId,
                                             WindowsPhoneDeviceLicenses = sLicenseData.WindowsPhoneDeviceLicenses,
                                             SFAssetReferenceId = sLicenseData.SFAssetReferenceId
                                         };
                    return true;
                }
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns true as soon as either check accepts the signature. The RSA check runs first,
        /// and a false result or any exception from it falls through to the legacy check. The
        /// legacy step catches and logs only ArgumentException; any other exception type from it
        /// escapes to the caller. Returns false when neither check accepts.
        /// </summary>
        private static bool VerifyStringSignature(string source, string signature)
        {
            // first try new way (RSA encryption by default)
            try
            {
                if (Cripter.VerifyStringSignatureRsa(source, signature))
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                // This is logged as a warning rather than an error because the legacy check still
                // follows and may accept the signature.
                Log.Warning("VerifyStringSignature failed: {Message}. Will try using legacy encryption.",
                    exception.Message);
            }

            // now try old - legacy way
            try
            {
                if (Cripter.VerifyStringSignature(source, signature))
                {
                    return true;
                }
            }
            catch (ArgumentException exception)
            {
                Log.Error(exception, "VerifyStringSignature using legacy encryption failed: {Message}",
                    exception.Message);
            }

            // Reached when both checks returned false or threw exceptions that were caught.
            return false;
        }

        #endregion
    }
}
