namespace Dratavo.RemoteControl.Server.Core;

/// <summary>
/// File Adapter interface
/// </summary>
public interface IFile
{
    /// <summary>
    /// Reads the contents of the file into a byte array.
    /// </summary>
    /// <param name="fileFullPath">full path of the file</param>
    byte[] FileReadAllBytes(string fileFullPath);
}
