using System;
using System.IO;
using System.Linq;
using Dratavo.Connect.Common.Definitions.FileStoreModels;

namespace Dratavo.Connect.FileStoreService.Helpers;

public static class FileStoreExtensions
{
    /// <summary>
    /// Characters not allowed in a stored name on any platform the service runs on.
    /// </summary>
    private static readonly char[] InvalidNameChars = ['<', '>', ':', '"', '/', '\\', '|', '?', '*', '\0'];
    private const int MaxNameLength = 255;

    /// <summary>
    /// General files sit in the root folder; every other purpose has a folder of its own name.
    /// </summary>
    public static string ToFolderPath(this FileStoreFilePurpose filePurpose)
    {
        return filePurpose == FileStoreFilePurpose.General ? string.Empty : filePurpose.ToString();
    }

    public static FileStoreFilePurpose ToFileStoreFilePurpose(this string folderPath)
    {
        return Enum.TryParse(folderPath, ignoreCase: true, out FileStoreFilePurpose purpose) && Enum.IsDefined(purpose)
            ? purpose
            : FileStoreFilePurpose.General;
    }

    /// <summary>
    /// Drops invalid and control characters and surrounding blanks; null stays null.
    /// </summary>
    public static string SanitizeFileName(this string fileName)
    {
        if (fileName == null)
        {
            return null;
        }

        return new string(fileName.Where(c => !char.IsControl(c) && !InvalidNameChars.Contains(c)).ToArray()).Trim();
    }

    public static bool IsValidFileName(this string fileName)
    {
        return !string.IsNullOrWhiteSpace(fileName)
               && fileName.Length <= MaxNameLength
               && fileName != "." && fileName != ".."
               && !fileName.Any(c => char.IsControl(c) || InvalidNameChars.Contains(c));
    }

    /// <summary>
    /// A relative path of valid names, so a file can never land outside the store's root.
    /// </summary>
    public static bool IsValidFolderPath(this string folderPath)
    {
        return !Path.IsPathRooted(folderPath)
               && folderPath.Split('/', '\\').All(IsValidFileName);
    }
}
