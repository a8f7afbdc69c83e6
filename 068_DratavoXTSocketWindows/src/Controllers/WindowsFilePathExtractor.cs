using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Windows.Interop;
using System.Text;

namespace Dratavo.XTSocket.Windows.Controllers;

/// <summary>
/// Limited query rights are enough, so the path of elevated or service processes can be read too.
/// </summary>
internal class WindowsFilePathExtractor : IFilePathExtractor
{
    private const uint ProcessQueryLimitedInformation = 0x1000;

    public string GetFilePath(int processId)
    {
        using var process = Kernel32.OpenProcess(ProcessQueryLimitedInformation, false, processId);
        if (process.IsInvalid)
        {
            return null;
        }

        uint size = 1024;
        var path = new StringBuilder((int)size);
        return Kernel32.QueryFullProcessImageName(process, 0, path, ref size) ? path.ToString() : null;
    }
}
