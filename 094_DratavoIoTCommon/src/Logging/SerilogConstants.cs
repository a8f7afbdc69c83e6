/*
 * Shared names for the logging-service sink's configuration, the standalone Serilog file, the
 * default message template and the component-id property.
 */
namespace Dratavo.IoT.Common.Logging
{
    public class SerilogConstants
    {
        public const string LoggingServiceSinkNameConfig = "LoggingServiceSink";
        public const string LoggingServiceBaseAddressSettingName = "baseAddress";
        public const string StandaloneSerilogConfigFileName = "serilog.json";
        public const string DefaultMessageTemplate = "{Message}";
        public const string ComponentIdPropertyName = "ComponentId";
    }
}
