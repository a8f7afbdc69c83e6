/*
 * A success flag plus a message. Create stores the message as FailMessage even when the result is
 * a success.
 */
namespace Dratavo.IoT.Installer.Common
{
    public class ServiceOperationResult
    {
        public bool Success { get; set; }
        public string? FailMessage { get; set; }
        public static ServiceOperationResult Create(bool success, string message = "")
            => new ServiceOperationResult { Success = success, FailMessage = message };

    }
}
