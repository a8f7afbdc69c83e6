/*
 * Names shared by the Serilog setup code; SerilogHelper reads the standalone file name and the
 * ComponentId property name from here.
 */
namespace Dratavo.Connect.Common.Logging;

public class SerilogConstants()
{
    public const string LoggingServiceSinkNameConfig = "LoggingServiceSink";
    public const string LoggingServiceBaseAddressSettingName = "baseAddress";
    public const string StandaloneSerilogConfigFileName = "serilog.json";

    public const string DefaultMessageTemplate = "{Message}";
    public const string ComponentIdPropertyName = "ComponentId";
}
