using System;
using System.Runtime.InteropServices;

namespace Dratavo.XTSocket.Windows.Interop
{
    /// <summary>
    /// user32.dll calls that tell which process owns the foreground window.
    /// </summary>
    internal static class User32
    {
        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);
    }
}
