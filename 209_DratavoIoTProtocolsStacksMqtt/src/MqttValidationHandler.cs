/*
 * Checks an adapter initialization file in validation mode: Init pulls the first registered MQTT
 * server settings from the input JSON, rejects a loopback server address and records the tenant-id
 * flag, and FinalizeValidation writes a valid result carrying that flag to the output file.
 * Failures at each step are reported through LogErrorOutputAndExit.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt;

public class MqttValidationHandler(string inputFilePath, string outputFilePath, string encryptionKey)
    : BaseValidationHandlerNG(inputFilePath, outputFilePath, encryptionKey, MqttStateObject.Instance)
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

    private bool UseTenantId { get; set; }

    public override void Init()
    {
        base.Init();

        // The settings are read once and shared by both checks; Init must run before
        // FinalizeValidation, since UseTenantId is set here.
        var registrationSettings = GetRegistrationSettingsFromInitMessage();
        CheckForLoopbackAddressInRegistrationSettings(registrationSettings);
        GetTenantIdFlagFromRegistrationSettings(registrationSettings);
    }

    public override void FinalizeValidation()
    {
        try
        {
            // The dequeued result itself is discarded; only its presence is checked before a valid
            // result is written.
            if(!initializeResults.TryDequeue(out _))
            {
                LogErrorOutputAndExit("Failed to validate initialization messages: No result received from PA handler");
            }
            var protocolAdapterValidationResult = new MqttProtocolAdapterValidationResult
            {
                IsValid = true,
                ProtocolAdapterType = StateObject.PaComponentType,
                UseTenantIdPrefix = UseTenantId
            };
            WriteToOutputFile(protocolAdapterValidationResult);
        }
        catch (Exception ex)
        {
            LogErrorOutputAndExit($"Failed to validate initialization message: {ex.Message}");
        }
    }

    private MqttSettings? GetRegistrationSettingsFromInitMessage()
    {
        try
        {
            // The null-conditional chain passes a null token on when the input or a level in it is
            // null, and the catch below reports anything that throws.
            var token = InputFileDataToken?["InitActions"]?[0]?["Resource"];
            var actionsJson = JsonParserUtils.DeserializeInitializeProtocolMessage(token);
            if (actionsJson == null)
            {
                LogErrorOutputAndExit("Failed to validate initialization message: Message contents are not a prefixed JSON object string");
            }
            // Only the first entry of RegisterAPISettings is used; any further servers are
            // ignored.
            var registrationSettings = actionsJson?.GetAndDeserializeListOfSerializedItemsAs<MqttSettings>("RegisterAPISettings")?.FirstOrDefault();
            if (registrationSettings == null)
            {
                Log.Warn("Registration settings were not provided to the PA for validation");
                return null;
            }
            return registrationSettings;
        }
        catch (Exception ex)
        {
            LogErrorOutputAndExit($"Exception when getting registration settings from initialization message: {ex.Message}");
        }
        return null;
    }

    private void CheckForLoopbackAddressInRegistrationSettings(MqttSettings? registrationSettings)
    {
        // A null or blank address skips the check, so settings without an address pass; only an
        // address the helper reports as loopback is rejected.
        if (!string.IsNullOrWhiteSpace(registrationSettings?.ApiIpAddress) && URIHelper.IsLoopback(registrationSettings.ApiIpAddress))
        {
            LogErrorOutputAndExit("An MQTT server registered with a loopback address (localhost or 127.0.0.1) is not supported for protocol adapter clustering. Please use the fully qualified domain name (FQDN) when registering the server in DRATAVO Connect.");
        }
    }

    private void GetTenantIdFlagFromRegistrationSettings(MqttSettings? registrationSettings)
    {
        // Missing settings or a null flag give false, which FinalizeValidation writes as
        // UseTenantIdPrefix.
        UseTenantId = registrationSettings?.UseTenantId ?? false;
    }
}
