using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dratavo.XTSocket.Windows.Interop
{
    /// <summary>
    /// kernel32.dll calls used by the pipe sockets and the IAM and process helpers.
    /// </summary>
    internal static class Kernel32
    {
        /// <summary>
        /// Failure gives an invalid handle, not an exception; check IsInvalid and
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern SafePipeHandle CreateNamedPipe(string lpName, uint dwOpenMode, uint dwPipeMode,
            uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut,
            ref SECURITY_ATTRIBUTES lpSecurityAttributes);

        /// <summary>
        /// These give the process id at the other end of a connected pipe.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetNamedPipeClientProcessId(SafePipeHandle pipe, out int clientProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetNamedPipeServerProcessId(SafePipeHandle pipe, out int serverProcessId);

        /// <summary>
        /// This reads without removing data. With a null buffer and size 0 it only reports the
        /// bytes waiting.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool PeekNamedPipe(SafePipeHandle hNamedPipe, byte[] lpBuffer, uint nBufferSize,
            out uint lpBytesRead, out uint lpTotalBytesAvail, out uint lpBytesLeftThisMessage);

        /// <summary>
        /// Returns IntPtr.Zero on success.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// dwLength must be set to the struct size before the call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern SafeProcessHandle OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        /// <summary>
        /// lpdwSize is the buffer capacity in characters on input and the name length on output.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool QueryFullProcessImageName(SafeProcessHandle hProcess, uint dwFlags,
            StringBuilder lpExeName, ref uint lpdwSize);
    }
}
