using Dratavo.XTSocket.Common.Interfaces;

namespace Dratavo.XTSocket.Linux;

/// <summary>
/// The socket files in the socket folder name the producers; a file whose producer has gone is
/// dropped later, when connecting to it fails.
/// </summary>
internal class LinuxDiscoverController : IDiscoverController
{
    public IEnumerable<string> ActiveProducers()
    {
        var directory = SocketPath.GetSocketDirectory();
        if (!Directory.Exists(directory))
        {
            return Enumerable.Empty<string>();
        }

        return Directory.EnumerateFiles(directory, SocketPath.Prefix + "*")
            .Select(path => Path.GetFileName(path).Substring(SocketPath.Prefix.Length))
            .ToList();
    }
}
