/*
 * Checks the initialization data for the MQTT adapter in validation mode and writes a result file.
 * Init reads the first init action's resource and deserializes the registration settings from it.
 * It then rejects loopback server addresses and records the tenant id flag. FinalizeValidation
 * requires a queued initialization result and writes a valid result carrying that flag. Failures
 * are reported through LogErrorOutputAndExit.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;
using System;
using System.Linq;
using System.Reflection;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt
{
    public class MqttValidationHandler : BaseValidationHandlerNG
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public MqttValidationHandler(string inputFilePath, string outputFilePath, string encryptionKey) : base(inputFilePath, outputFilePath, encryptionKey, MqttStateObject.Instance)
        {
        }

        /// <summary>
        /// Set during Init and read in FinalizeValidation; stays false when no registration
        /// settings were found.
        /// </summary>
        private bool UseTenantId { get; set; }

        public override void Init()
        {
            base.Init();

            var registrationSettings = GetRegistrationSettingsFromInitMessage();

            CheckForLoopbackAddressInRegistrationSettings(registrationSettings);
            GetTenantIdFlagFromRegistrationSettings(registrationSettings);
        }

        public override void FinalizeValidation()
        {
            try
            {
                // The dequeued value is discarded; only whether a result exists matters.
                if (!initializeResults.TryDequeue(out _))
                {
                    LogErrorOutputAndExit("Failed to validate initialization messages: No result received from PA handler");
                }

                var message = new MqttProtocolAdapterValidationResult
                {
                    IsValid = true,
                    ProtocolAdapterType = StateObject.PaComponentType,
                    UseTenantIdPrefix = UseTenantId
                };

                WriteToOutputFile(message);
            }
            catch (Exception ex)
            {
                LogErrorOutputAndExit("Failed to validate initialization message: " + ex.Message);
            }
        }

        private MqttSettings GetRegistrationSettingsFromInitMessage()
        {
            try
            {
                // Null-conditional indexing walks InitActions, then element 0, then Resource, so a
                // missing level gives null instead of throwing.
                var initializeProtocolMessage = JsonParserUtils.DeserializeInitializeProtocolMessage(InputFileDataToken?["InitActions"]?[0]?["Resource"]);

                if (initializeProtocolMessage is null)
                {
                    LogErrorOutputAndExit("Failed to validate initialization message: Message contents are not a prefixed JSON object string");
                }

                // Only the first entry of the RegisterAPISettings list is used.
                var registerSettings = initializeProtocolMessage?.GetAndDeserializeListOfSerializedItemsAs<MqttSettings>("RegisterAPISettings")?.FirstOrDefault();

                // Missing settings only produce a warning: the loopback check is then skipped and
                // UseTenantId stays false.
                if (registerSettings is null)
                {
                    Log.Warn("Registration settings were not provided to the PA for validation");
                    return null;
                }

                return registerSettings;
            }
            catch (Exception ex)
            {
                LogErrorOutputAndExit("Exception when getting registration settings from initialization message: " + ex.Message);
            }

            // Reached only through the catch block.
            return null;
        }

        private void CheckForLoopbackAddressInRegistrationSettings(MqttSettings registrationSettings)
        {
            // An empty, whitespace or absent address skips the check; only a non-blank address
            // goes to URIHelper.IsLoopback.
            if (!string.IsNullOrWhiteSpace(registrationSettings?.ApiIpAddress) && URIHelper.IsLoopback(registrationSettings.ApiIpAddress))
            {
                LogErrorOutputAndExit("An MQTT server registered with a loopback address (localhost or 127.0.0.1) is not supported for protocol adapter clustering. Please use the fully qualified domain name (FQDN) when registering the server in DRATAVO Connect.");
            }
        }

        private void GetTenantIdFlagFromRegistrationSettings(MqttSettings registrationSettings)
        {
            // Null settings, or a null flag, give false.
            UseTenantId = registrationSettings?.UseTenantId ?? false;
        }
    }
}
