/*
 * Validates an MQTT RPC adapter's initialization data. Init reads the first RegisterAPISettings
 * entry from the first InitActions resource, rejects a loopback server address and records whether
 * a tenant id is set. FinalizeValidation checks that an initialize result was queued, then writes
 * a valid result that carries the tenant flag. Each failure is reported through
 * LogErrorOutputAndExit.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using System;
using System.Linq;
using System.Reflection;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    public class MqttRpcValidationHandler : BaseValidationHandlerNG
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public MqttRpcValidationHandler(
            string inputFilePath,
            string outputFilePath,
            string encryptionKey)
            : base(inputFilePath, outputFilePath, encryptionKey, MqttRpcStateObject.Instance)
        {
        }
        
        /// <summary>
        /// Set by Init. It is false when settings are missing or the tenant id is blank.
        /// </summary>
        private bool UseTenantId { get; set; }

        public override void Init()
        {
            base.Init();

            // Null settings are passed on, and both following steps treat null as no address and
            // no tenant.
            var registrationSettings = GetRegistrationSettingsFromInitMessage();
            CheckForLoopbackAddressInRegistrationSettings(registrationSettings);
            GetTenantIdFlagFromRegistrationSettings(registrationSettings);
        }

        public override void FinalizeValidation()
        {
            try
            {
                // The dequeued value is discarded; only whether one was present matters.
                if (!initializeResults.TryDequeue(out _))
                {
                    LogErrorOutputAndExit("Failed to validate initialization messages: No result received from PA handler");
                }

                // IsValid is set to true outright; failed checks are reported through
                // LogErrorOutputAndExit instead.
                var validationResultMessage = new MqttRpcProtocolAdapterValidationResult
                {
                    IsValid = true,
                    ProtocolAdapterType = StateObject.PaComponentType,
                    UseTenantIdPrefix = UseTenantId
                };

                WriteToOutputFile(validationResultMessage);
            }
            catch (Exception ex)
            {
                // Any exception while building or writing the result is reported with its message.
                LogErrorOutputAndExit($"Failed to validate initialization message: {ex.Message}");
            }
        }

        private MqttRpcSettings GetRegistrationSettingsFromInitMessage()
        {
            try
            {
                // The lookup yields null when InputFileDataToken, InitActions or Resource is null.
                // Any exception here is caught and reported below.
                var initializeProtocolMessage = JsonParserUtils.DeserializeInitializeProtocolMessage(InputFileDataToken?["InitActions"]?[0]?["Resource"]);
                if (initializeProtocolMessage is null)
                {
                    LogErrorOutputAndExit("Failed to validate initialization message: Message contents are not a prefixed JSON object string");
                }

                // Only the first settings item is used, and ?. keeps this step null-safe.
                var registrationSettings = initializeProtocolMessage?
                    .GetAndDeserializeListOfSerializedItemsAs<MqttRpcSettings>("RegisterAPISettings")
                    ?.FirstOrDefault();

                if (registrationSettings is null)
                {
                    // Missing settings are only a warning, because the later steps accept null.
                    Log.Warn("Registration settings were not provided to the PA for validation");
                    return null;
                }

                return registrationSettings;
            }
            catch (Exception ex)
            {
                LogErrorOutputAndExit("Exception when getting registration settings from initialization message: " + ex.Message);
            }

            // Reached only if LogErrorOutputAndExit returns after the catch.
            return null;
        }

        private void CheckForLoopbackAddressInRegistrationSettings(MqttRpcSettings registrationSettings)
        {
            // Skip this check if there are no registration settings
            if (!string.IsNullOrWhiteSpace(registrationSettings?.ApiIpAddress))
            {
                // URIHelper decides what counts as loopback; a match stops validation with the
                // clustering message.
                if (URIHelper.IsLoopback(registrationSettings.ApiIpAddress))
                {
                    LogErrorOutputAndExit("An MQTT server registered with a loopback address (localhost or 127.0.0.1) is not supported for protocol adapter clustering. Please use the fully qualified domain name (FQDN) when registering the server in DRATAVO Connect.");
                }
            }
        }

        private void GetTenantIdFlagFromRegistrationSettings(MqttRpcSettings registrationSettings)
        {
            // Example: a TenantId of "  " gives false, and "t1" gives true.
            UseTenantId = !string.IsNullOrWhiteSpace(registrationSettings?.TenantId);
        }
    }
}
