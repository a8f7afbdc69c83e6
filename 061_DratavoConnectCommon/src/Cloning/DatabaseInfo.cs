/*
 * Per-database entry of the manifest: name, state, backup and archive flags, size and SQL
 * settings. As a record, it compares by value over every property.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Cloning;

public record DatabaseInfo
{
    public string? DbName { get; set; }
    public bool Optional { get; set; }
    public string? State { get; set; }
    public string? BackupName { get; set; }
    public bool IncludedInArchive { get; set; }
    public double DbSizeMb { get; set; }
    public int CompatibilityLevel { get; set; }
    public string? CollationName { get; set; }
    public string? RecoveryModel { get; set; }
    [DefaultValue(false)]
    public bool IsAutoCloseOn { get; set; }
    [DefaultValue(false)]
    public bool IsAutoShrinkOn { get; set; }

    /// <summary>
    /// Copies only the five SQL settings from o and leaves name, state, the backup fields and size
    /// untouched; o must not be null.
    /// </summary>
    public void Populate(DatabaseInfo o)
    {
        CompatibilityLevel = o.CompatibilityLevel;
        RecoveryModel = o.RecoveryModel;
        CollationName = o.CollationName;
        IsAutoCloseOn = o.IsAutoCloseOn;
        IsAutoShrinkOn = o.IsAutoShrinkOn;
    }
}
