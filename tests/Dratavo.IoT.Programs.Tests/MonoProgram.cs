using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Dratavo.IoT.Programs.Tests
{
    /// <summary>
    /// A net48 program of the tree run from a copy of its build output (shipped .config included),
    /// with its standard output and error collected.
    /// </summary>
    public sealed class MonoProgram : IDisposable
    {
        private readonly StringBuilder _output = new StringBuilder();

        public MonoProgram(string directoryKey, string fileName, string arguments)
        {
            string source = typeof(MonoProgram).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == directoryKey).Value;
            Directory = Path.Combine(Path.GetTempPath(), "iot-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
            foreach (string file in System.IO.Directory.GetFiles(source))
                File.Copy(file, Path.Combine(Directory, Path.GetFileName(file)));

            Process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = Directory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            });
            Process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            Process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        public string Directory { get; }

        public Process Process { get; }

        public string Output { get { lock (_output) return _output.ToString(); } }

        public bool WaitForOutput(string text, int seconds)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!Output.Contains(text) && !Process.HasExited && DateTime.UtcNow < deadline)
                Thread.Sleep(100);
            return Output.Contains(text);
        }

        public bool WaitForExit(int seconds)
        {
            if (!Process.WaitForExit(seconds * 1000))
                return false;
            Process.WaitForExit();
            return true;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            try { if (!Process.HasExited) Process.Kill(true); Process.WaitForExit(10000); } catch { }
            try { System.IO.Directory.Delete(Directory, true); } catch { }
        }
    }
}
