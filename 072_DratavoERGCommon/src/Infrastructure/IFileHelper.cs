namespace Dratavo.ERG.Infrastructure
{
    /// <summary>
    /// Appends text to a log file, rolling over to a numbered file when it grows too large.
    /// </summary>
    public interface IFileHelper
    {
        void WriteIntoFile(string filePath, string fileName, string text, int maxFileSize = 0);
    }
}
