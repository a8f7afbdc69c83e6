using Dratavo.XTSocket.Common.Iam.Interfaces;
using Dratavo.XTSocket.Windows.Interop;
using System;
using System.Threading;

namespace Dratavo.XTSocket.Windows.Iam;

/// <summary>
/// Checks the foreground window once a second and reports the time whenever this process's window
/// comes to the front.
/// </summary>
internal sealed class LastOpenedWindowsApi : ILastOpenedApi, IDisposable
{
    private readonly int processId = Environment.ProcessId;
    private Timer timer;
    private bool wasInFront;

    public event EventHandler<string> LastOpenedEvent;

    public void Start()
    {
        wasInFront = false;
        // The first check runs at once. ??= stops a second Start from adding a timer, but
        // resetting wasInFront means a window already in front is reported again.
        timer ??= new Timer(_ => CheckForeground(), null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
    }

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
    }

    private void CheckForeground()
    {
        // This runs on a timer thread, so handlers are raised there.
        User32.GetWindowThreadProcessId(User32.GetForegroundWindow(), out var foregroundProcessId);
        var isInFront = foregroundProcessId == processId;
        // Only the change to the front is reported, not each second the window stays there.
        if (isInFront && !wasInFront)
        {
            LastOpenedEvent?.Invoke(this, DateTime.Now.ToString("o"));
        }

        wasInFront = isInFront;
    }

    public void Dispose() => Stop();
}
