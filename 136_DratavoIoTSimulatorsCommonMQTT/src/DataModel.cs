/*
 * Empty abstract bases; PublishMessageAsync serializes each Message by its runtime type.
 */
namespace Dratavo.IoT.Simulators.Common.MQTT;

public abstract class Alert
{

};

public abstract class Message
{
};
