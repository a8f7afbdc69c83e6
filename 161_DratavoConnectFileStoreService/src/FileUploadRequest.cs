/*
 * Carries a caller's options for storing a file: its purpose, visibility, removal rules,
 * overwrite, encryption and an optional removal date.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using System.Collections.Concurrent;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.FileStoreService.DataAccess;
using Dratavo.Connect.FileStoreService.Jobs;
using Dratavo.Connect.FileStoreService.Helpers;
using Dratavo.Connect.Common.Encryption;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Dratavo.Connect.FileStoreService;

public class FileUploadRequest
{
    public Common.Definitions.FileStoreModels.FileStoreFilePurpose FilePurpose { get; set; } = default!;
    /// <summary>
    /// Defaults make files user-visible and removable, with overwrite and encryption off unless
    /// set.
    /// </summary>
    public bool UserVisible { get; set; } = true;
    public bool RemovalAllowedFromFS { get; set; } = true;
    public bool Overwrite { get; set; } = false;
    public bool Encrypt { get; set; } = false;
    public DateTimeOffset? RemovalDate { get; set; }
}
