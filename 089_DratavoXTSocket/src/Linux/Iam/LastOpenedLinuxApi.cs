using System.Diagnostics;
using Dratavo.XTSocket.Common.Iam.Interfaces;

namespace Dratavo.XTSocket.Linux.Iam;

/// <summary>
/// There is no common window focus to watch here, so the time the process was started is
/// reported when monitoring starts.
/// </summary>
internal sealed class LastOpenedLinuxApi : ILastOpenedApi
{
    public event EventHandler<string> LastOpenedEvent;

    public void Start()
    {
        using var process = Process.GetCurrentProcess();
        LastOpenedEvent?.Invoke(this, process.StartTime.ToString("o"));
    }

    public void Stop()
    {
    }
}
