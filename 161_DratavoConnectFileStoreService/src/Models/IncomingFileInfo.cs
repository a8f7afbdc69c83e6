namespace Dratavo.Connect.FileStoreService.Models
{
    /// <summary>
    /// Helper to pass file info around
    /// </summary>
    /// <param name="Body">The body of the request</param>
    /// <param name="ContentType">The content type of the request</param>
    /// <param name="Description">The file description of the file attached</param>
    public record struct IncomingFileInfo (System.IO.Stream Body, string ContentType, string? Description);
}
