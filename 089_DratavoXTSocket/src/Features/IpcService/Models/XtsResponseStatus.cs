namespace Dratavo.XTSocket.Features.IpcService.Models;

/// <summary>
/// Status an XTSResponse carries when no error occurred.
/// </summary>
internal enum XtsResponseStatus
{
    success = 1
}
