/*
 * Maps file extensions to MIME types with the framework's default table, adding nothing.
 */
using Microsoft.AspNetCore.StaticFiles;

namespace Dratavo.Connect.ManagementServer;

public class CustomContentTypeProvider : FileExtensionContentTypeProvider
{
    public CustomContentTypeProvider()
        : base()
    {
    }
}
