namespace Dratavo.XTSocket.Common.Interfaces;

/// <summary>
/// Finds the executable file of a running process; null when it cannot be read.
/// </summary>
public interface IFilePathExtractor
{
    string GetFilePath(int processId);
}
