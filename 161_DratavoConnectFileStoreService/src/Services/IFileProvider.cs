/*
 * Describes an incoming file by its name, description, overwrite and encryption flags, and an
 * already open content stream.
 */
using System.IO;

namespace Dratavo.Connect.FileStoreService.Services;

public interface IFileProvider
{
    string FileName { get; }
    bool   Overwrite { get; }
    bool   Encrypt { get; }
    Stream File { get; }
    string Description { get; }
}
