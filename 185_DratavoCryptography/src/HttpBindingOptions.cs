using System.Security.Authentication;

namespace Dratavo.Cryptography;

/// <summary>
/// Http Binding Options
/// </summary>
public class HttpBindingOptions
{
    /// <summary>
    /// Disable TLS 1.3
    /// </summary>
    public bool DisableTls13 { get; set; }
}
