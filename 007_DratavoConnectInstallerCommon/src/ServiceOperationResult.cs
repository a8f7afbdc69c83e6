/*
 * Reports whether a service operation succeeded, with a failure message.
 */
namespace Dratavo.Connect.Installer.Common;

public class ServiceOperationResult
{
    public bool Success { get; set; } = false;

    public string FailMessage { get; set; }

    /// <summary>
    /// A bare new instance leaves FailMessage null; this factory always sets it.
    /// </summary>
    public static ServiceOperationResult Create(bool success, string message = "")
    {
        return new ServiceOperationResult
        {
            Success = success,
            FailMessage = message
        };
    }

}
