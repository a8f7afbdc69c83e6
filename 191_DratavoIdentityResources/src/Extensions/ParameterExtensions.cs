namespace Dratavo.Identity.Resources.Extensions;

/// <summary>
/// Form parameters of a token request.
/// </summary>
public static class ParameterExtensions
{
    /// <summary>
    /// Sets the parameter; an empty value throws, since the request would be invalid without it.
    /// </summary>
    public static void AddRequiredParameter(this IDictionary<string, string> parameters, string key, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentException("Parameter is required", key);
        }

        parameters[key] = value;
    }

    /// <summary>
    /// Sets the parameter only when the value is not empty.
    /// </summary>
    public static void AddOptionalParameter(this IDictionary<string, string> parameters, string key, string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            parameters[key] = value;
        }
    }
}
