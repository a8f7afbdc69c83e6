/*
 * How a feature delivers data: polled on request or pushed as events.
 */
namespace Dratavo.XTSocket.Transform.enums;

public enum FeatureType
{
    POLL,
    EVENT
}
