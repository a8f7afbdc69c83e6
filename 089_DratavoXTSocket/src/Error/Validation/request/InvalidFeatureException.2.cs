/*
 * Request error saying the given name is not a known feature.
 */
namespace Dratavo.XTSocket.Error.validation.request;

public class InvalidFeatureException : RequestException
{
    public InvalidFeatureException(string featureName, XTSStatus status = XTSStatus.INVALID_FEATURE) : base($"{featureName} is not a feature", status)
    { }
}
