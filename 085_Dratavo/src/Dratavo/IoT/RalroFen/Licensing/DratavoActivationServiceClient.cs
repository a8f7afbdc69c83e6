/*
 * Builds LicenseInformation records from three sources: signed license data fetched from the
 * injected activation service, a License returned by registration, and a license file text in
 * either a SignedData or an MCActivation XML layout. Both signed paths check
 * Cripter.VerifyStringSignature over the inner data string before deserializing it with
 * DataContractSerializer into LicenseData and copying its fields. The MCActivation path verifies
 * the signature over the LicenseAttributes element, then reads each child node through small parse
 * helpers that substitute fixed defaults for missing nodes. The only state is the injected service
 * and a static logger, so calls need no particular order.
 */
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Serilog;
using Dratavo.IoT.RalroFen.ActivationService;
using Dratavo.TelnoNex.DraveNia;

namespace Dratavo.IoT.RalroFen.Licensing;

public class DratavoActivationServiceClient : IDratavoActivationServiceClient
{
    /// <summary>
    /// GetCurrentMethod here is the static initializer, so its declaring type is this class and log
    /// entries carry this class as their source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private readonly IActivationService activationService;

    /// <summary>
    /// The service is stored as given; there is no null check, so a null service fails only on the
    /// first network call.
    /// </summary>
    public DratavoActivationServiceClient(IActivationService activationService)
    {
        this.activationService = activationService;
    }

    /// <summary>
    /// Sends the registration code, installation id and product version, leaving Lcid,
    /// LastActivationId and PreviousRegistrationCode at their defaults of 0 and null. Returns null
    /// when the signature check fails; network or deserialization exceptions reach the caller.
    /// </summary>
    public async Task<LicenseInformation?> GetLicenseInformationAsync(string registrationCode,
        string installationId, string productVersion)
    {
        McInstallationData installationData = new()
        {
            RegistrationCode = registrationCode,
            InstallationId = installationId,
            ProductVersion = productVersion
        };

        // ConfigureAwait(false) lets the rest of the method, including verification and XML
        // parsing, run without returning to the caller's synchronization context.
        SignedData signedLicenseData = await activationService.GetLicenseDataAsync(installationData)
            .ConfigureAwait(false);

        // An ArgumentException from the verifier gets the same treatment as a false result, so
        // input the verifier rejects as malformed also yields null instead of an exception.
        try
        {
            if (!Cripter.VerifyStringSignature(signedLicenseData.Data, signedLicenseData.Signature))
            {
                Log.Error("License data has an invalid signature");
                return null;
            }
        }
        catch (ArgumentException)
        {
            Log.Error("License data has an invalid signature");
            return null;
        }

        using MemoryStream licenseDataStream = new(Encoding.UTF8.GetBytes(signedLicenseData.Data));
        // Data is itself a serialized LicenseData, encoded as UTF-8 bytes for the serializer; only
        // the verified string is parsed, never anything outside it.
        DataContractSerializer licenseDataSerializer =
            new(typeof(Dratavo.TelnoNex.DraveNia.ActivationService.LicenseData));
        var data = (Dratavo.TelnoNex.DraveNia.ActivationService.LicenseData) licenseDataSerializer
            .ReadObject(licenseDataStream);

        return new LicenseInformation
        {
            ActivationId = data.ActivationId,
            AndroidDeviceLicenses = data.AndroidDeviceLicenses,
            BlackBerryDeviceLicenses = data.BlackBerryDeviceLicenses,
            ClearReportsLicense = data.ClearReportsLicense,
            DecommissionDate = data.DecommissionDate,
            DeliveryDate = data.DeliveryDate,
            DesktopDeviceLicenses = data.DesktopDeviceLicenses,
            DeviceLicenses = data.DeviceLicenses,
            HubScannerDeviceLicenses = data.HubScannerDeviceLicenses,
            InstallationId = data.InstallationId,
            IosDeviceLicenses = data.IosDeviceLicenses,
            IsSubscription = data.IsSubscription,
            IsTrial = data.IsTrial,
            LanguageCode = data.LanguageCode,
            LinuxDeviceLicenses = data.LinuxDeviceLicenses,
            MaxDevicesPerUserLicense = data.MaxDevicesPerUserLicense,
            MaxProductVersion = data.MaxProductVersion,
            PremiumDeviceLicenses = data.PremiumDeviceLicenses,
            PrinterDeviceLicenses = data.PrinterDeviceLicenses,
            ProductId = data.ProductId,
            RegistrationCode = data.RegistrationCode,
            ScannerDeviceLicenses = data.ScannerDeviceLicenses,
            ServerLicenses = data.ServerLicenses,
            ServiceExpDate = data.ServiceExpDate,
            UserLicenses = data.UserLicenses,
            UniqueId = data.UniqueId,
            WindowsPhoneDeviceLicenses = data.WindowsPhoneDeviceLicenses,
            SFAssetReferenceId = data.SFAssetReferenceId
        };
    }

    /// <summary>
    /// Unlike GetLicenseInformationAsync, this copies the License object's members directly with no
    /// signature step. License has no ClearReportsLicense member, so that property is not set here.
    /// </summary>
    public async Task<LicenseInformation?> RegisterLicenseAsync(string registrationCode, string installationId,
        string productVersion)
    {
        McInstallationData installationData = new()
        {
            RegistrationCode = registrationCode,
            InstallationId = installationId,
            ProductVersion = productVersion
        };

        License license =
            await activationService.GetLicenseAsync(installationData);

        return new LicenseInformation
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
    }

    /// <summary>
    /// Chooses a parser by a case-sensitive substring test on the raw text. SignedData is tested
    /// first, so text containing both markers, such as an MCActivation file whose values mention
    /// SignedData, goes to the SignedData parser. Text with neither marker returns false with a
    /// null result.
    /// </summary>
    public bool TryParseLicenseFile(string licenseFileData, out LicenseInformation? licenseInformation)
    {
        if (licenseFileData.Contains("SignedData"))
        {
            Log.Debug("Detected SignedData license format");
            return TryParseSignedDataLicenseFile(licenseFileData, out licenseInformation);
        }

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
    /// The whole body sits in one try, so malformed XML, an unparsable number, bool or date, or a
    /// missing InstallationId (Guid.Parse on null throws) all end as a logged false rather than an
    /// exception.
    /// </summary>
    private static bool TryParseMcActivationLicenseFile(string licenseFileData,
        out LicenseInformation? licenseInformation)
    {
        try
        {
            XmlDocument dataDoc = new();
            dataDoc.LoadXml(licenseFileData);
            // The leading slash makes this an absolute path, so MCActivation must be the
            // document's root element; a nested MCActivation is not found.
            XmlNode? rootNode = dataDoc.SelectSingleNode("/MCActivation");
            if (rootNode == null)
            {
                Log.Error("Can't find MCActivation node in license XML");
                licenseInformation = null;
                return false;
            }

            XmlNode? licenseAttributesNode = rootNode.SelectSingleNode("LicenseAttributes");
            if (licenseAttributesNode == null)
            {
                Log.Error("Can't find LicenseAttributes node in license XML");
                licenseInformation = null;
                return false;
            }

            // The signature is checked before any field is read, so no value from an unverified
            // file reaches licenseInformation.
            if (!VerifyMcActivationSignature(licenseAttributesNode, rootNode))
            {
                Log.Error("License has an invalid signature");
                licenseInformation = null;
                return false;
            }

            // Missing integer nodes become -1, missing booleans false and missing dates
            // DateTime.MinValue. MaxDevicesPerUserLicense and UserLicenses therefore get -1, not
            // null, when absent: a file without a UserLicenses node yields UserLicenses = -1.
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
            Log.Information("MCActivation license file parsed successfully");
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error occured when parsing license attributes");
            licenseInformation = null;
            return false;
        }
    }

    /// <summary>
    /// The signed text is OuterXml as XmlDocument reproduces it after loading, so the signature
    /// must have been made over that exact serialization of LicenseAttributes. Signature must be a
    /// direct child of the root; without it the result is false. Exceptions from the verifier
    /// propagate to the caller's catch.
    /// </summary>
    private static bool VerifyMcActivationSignature(XmlNode licenseAttributesNode, XmlNode rootNode)
    {
        string licenseAttributesData = licenseAttributesNode.OuterXml;
        XmlNode? signatureNode = rootNode.SelectSingleNode("Signature");
        if (signatureNode == null)
        {
            return false;
        }

        string signature = signatureNode.InnerText;

        return Cripter.VerifyStringSignature(licenseAttributesData, signature);
    }

    /// <summary>
    /// Returns null only when the child element is absent. An empty element returns an empty
    /// string, which the numeric, bool and date helpers then fail to parse.
    /// </summary>
    private static string? GetStringFromNode(XmlNode nodeParent, string nodeName)
    {
        return nodeParent.SelectSingleNode(nodeName)?.InnerText;
    }

    /// <summary>
    /// The -1 sentinel marks an absent node. int.Parse uses the current culture and throws on
    /// non-numeric text or overflow, for example "3000000000" exceeds int.MaxValue.
    /// </summary>
    private static int GetIntFromNode(XmlNode nodeParent, string nodeName)
    {
        string? stringValue = GetStringFromNode(nodeParent, nodeName);
        if (stringValue == null)
        {
            return -1;
        }

        return int.Parse(stringValue);
    }

    /// <summary>
    /// bool.Parse accepts "True" or "false" in any letter case, with surrounding whitespace; "1" or
    /// "yes" throw.
    /// </summary>
    private static bool GetBoolFromNode(XmlNode nodeParent, string nodeName)
    {
        string? stringValue = GetStringFromNode(nodeParent, nodeName);
        if (stringValue == null)
        {
            return false;
        }

        return bool.Parse(stringValue);
    }

    /// <summary>
    /// DateTime.Parse reads the text with the current culture, so an ambiguous value like
    /// "03/04/2024" resolves to different days on differently configured machines.
    /// </summary>
    private static DateTime GetDateTimeFromNode(XmlNode nodeParent, string nodeName)
    {
        string? stringValue = GetStringFromNode(nodeParent, nodeName);
        if (stringValue == null)
        {
            return DateTime.MinValue;
        }

        return DateTime.Parse(stringValue);
    }

    /// <summary>
    /// The outer deserialization sits outside the try, so malformed XML or a document that is not a
    /// SignedData throws to the caller instead of returning false. Only a failed or rejected
    /// signature check returns false, and neither case is logged here.
    /// </summary>
    private static bool TryParseSignedDataLicenseFile(string licenseFileData,
        out LicenseInformation? licenseInformation)
    {
        using MemoryStream licenseFileStream = new(Encoding.UTF8.GetBytes(licenseFileData));
        DataContractSerializer serializer = new(typeof(SignedData));
        // The result is asserted non-null, so a null from ReadObject surfaces as a
        // NullReferenceException at the signature check below.
        var signedDataObject = (SignedData) serializer.ReadObject(licenseFileStream)!;

        try
        {
            if (!Cripter.VerifyStringSignature(signedDataObject.Data, signedDataObject.Signature))
            {
                licenseInformation = null;
                return false;
            }
        }
        catch (ArgumentException)
        {
            licenseInformation = null;
            return false;
        }

        using MemoryStream licenseDataStream = new(Encoding.UTF8.GetBytes(signedDataObject.Data));
        // As in GetLicenseInformationAsync, only the verified Data string is parsed, after UTF-8
        // encoding, into LicenseData.
        DataContractSerializer licenseDataSerializer =
            new(typeof(Dratavo.TelnoNex.DraveNia.ActivationService.LicenseData));
        var data = (Dratavo.TelnoNex.DraveNia.ActivationService.LicenseData) licenseDataSerializer
            .ReadObject(licenseDataStream)!;

        licenseInformation = new LicenseInformation
        {
            ActivationId = data.ActivationId,
            AndroidDeviceLicenses = data.AndroidDeviceLicenses,
            BlackBerryDeviceLicenses = data.BlackBerryDeviceLicenses,
            ClearReportsLicense = data.ClearReportsLicense,
            DecommissionDate = data.DecommissionDate,
            DeliveryDate = data.DeliveryDate,
            DesktopDeviceLicenses = data.DesktopDeviceLicenses,
            DeviceLicenses = data.DeviceLicenses,
            HubScannerDeviceLicenses = data.HubScannerDeviceLicenses,
            InstallationId = data.InstallationId,
            IosDeviceLicenses = data.IosDeviceLicenses,
            IsSubscription = data.IsSubscription,
            IsTrial = data.IsTrial,
            LanguageCode = data.LanguageCode,
            LinuxDeviceLicenses = data.LinuxDeviceLicenses,
            MaxDevicesPerUserLicense = data.MaxDevicesPerUserLicense,
            MaxProductVersion = data.MaxProductVersion,
            PremiumDeviceLicenses = data.PremiumDeviceLicenses,
            PrinterDeviceLicenses = data.PrinterDeviceLicenses,
            ProductId = data.ProductId,
            RegistrationCode = data.RegistrationCode,
            ScannerDeviceLicenses = data.ScannerDeviceLicenses,
            ServerLicenses = data.ServerLicenses,
            ServiceExpDate = data.ServiceExpDate,
            UserLicenses = data.UserLicenses,
            UniqueId = data.UniqueId,
            WindowsPhoneDeviceLicenses = data.WindowsPhoneDeviceLicenses,
            SFAssetReferenceId = data.SFAssetReferenceId
        };
        return true;
    }
}
