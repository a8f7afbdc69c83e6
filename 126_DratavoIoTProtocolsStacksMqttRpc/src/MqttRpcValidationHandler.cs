/*
 * Validates an MQTT RPC adapter's initialization data from an input file and writes a result to an
 * output file. Init takes the first RegisterAPISettings entry from the first InitActions resource,
 * rejects a loopback API address and records whether a tenant id was given. FinalizeValidation
 * then requires a queued initialization result and writes a valid result that carries the tenant
 * flag. Failures are reported through LogErrorOutputAndExit.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;
using System;
using System.Linq;
using System.Reflection;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    public class MqttRpcValidationHandler : BaseValidationHandlerNG
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public MqttRpcValidationHandler(string inputFilePath, string outputFilePath, string encryptionKey) : base(inputFilePath, outputFilePath, encryptionKey, MqttRpcStateObject.Instance)
        {
        }

        /// <summary>
        /// Set in Init from the registration settings and reported as UseTenantIdPrefix; it is
        /// false when no settings were provided.
        /// </summary>
        private bool UseTenantId { get; set; }

        public override void Init()
        {
            base.Init();
            MqttRpcSettings? registrationSettings = GetRegistrationSettingsFromInitMessage();
            CheckForLoopbackAddressInRegistrationSettings(registrationSettings);
            GetTenantIdFlagFromRegistrationSettings(registrationSettings);
        }

        public override void FinalizeValidation()
        {
            try
            {
                // An empty queue is treated as a failed validation, and only the presence of a
                // result is checked here.
                if (!initializeResults.TryDequeue(out var result))
                {
                    LogErrorOutputAndExit("Failed to validate initialization messages: No result received from PA handler");
                }

                var validationMessage = new MqttRpcProtocolAdapterValidationResult
                {
                    IsValid = true,
                    ProtocolAdapterType = StateObject.PaComponentType,
                    UseTenantIdPrefix = UseTenantId
                };
                WriteToOutputFile(validationMessage);
            }
            catch (Exception ex)
            {
                LogErrorOutputAndExit($"Failed to validate initialization message: {ex.Message}");
            }
        }

        private MqttRpcSettings? GetRegistrationSettingsFromInitMessage()
        {
            try
            {
                // The resource comes from the first InitActions element; if any level is missing,
                // null-conditional indexing passes null to the parser.
                var initializationMessage = JsonParserUtils.DeserializeInitializeProtocolMessage(InputFileDataToken?["InitActions"]?[0]?["Resource"]);
                if (initializationMessage == null)
                {
                    LogErrorOutputAndExit($"Failed to validate initialization message: Message contents are not a prefixed JSON object string");
                }

                // Only the first item of the serialized RegisterAPISettings list is used. A
                // missing list or item gives null with a warning, not an error.
                var mqttSettings = initializationMessage?.GetAndDeserializeListOfSerializedItemsAs<MqttRpcSettings>("RegisterAPISettings")?.FirstOrDefault();
                if (mqttSettings == null)
                {
                    Log.Warn("Registration settings were not provided to the PA for validation");
                    return null;
                }

                return mqttSettings;
            }
            catch (Exception ex)
            {
                LogErrorOutputAndExit($"Exception when getting registration settings from initialization message: {ex.Message}");
            }

            // Reached only after the catch block, if the error call returns.
            return null;
        }

        private void CheckForLoopbackAddressInRegistrationSettings(MqttRpcSettings? registrationSettings)
        {
            if (!string.IsNullOrWhiteSpace(registrationSettings?.ApiIpAddress) && URIHelper.IsLoopback(registrationSettings.ApiIpAddress))
            {
                LogErrorOutputAndExit("An MQTT server registered with a loopback address (localhost or 127.0.0.1) is not supported for protocol adapter clustering. Please use the fully qualified domain name (FQDN) when registering the server in DRATAVO Connect.");
            }
        }

        private void GetTenantIdFlagFromRegistrationSettings(MqttRpcSettings? registrationSettings)
        {
            // Whitespace-only tenant ids count as absent, so " " gives false. The inherited
            // TenantId is read here, not TenantIdLegacy.
            UseTenantId = !string.IsNullOrWhiteSpace(registrationSettings?.TenantId);
        }
    }
}
