/*
 * Compares required and available megabytes for app files and for databases, each on its own named
 * drive. It also turns those figures into whole-number strings for display.
 */
using System.Globalization;

namespace Dratavo.Connect.Installer.Common;

public class SpaceCheckResult
{
    // AppFiles
    public double RequiredAppFilesSpaceMb { get; set; }
    /// <summary>
    /// The cast truncates toward zero, so 1023.9 MB shows as "1023".
    /// </summary>
    public string RequiredAppFilesSpaceAsString => ((int)RequiredAppFilesSpaceMb).ToString(CultureInfo.InvariantCulture);

    public double AvailableAppFilesSpaceMb { get; set; }
    public string AvailableAppFilesSpaceAsString => ((int)AvailableAppFilesSpaceMb).ToString(CultureInfo.InvariantCulture);
    
    /// <summary>
    /// Strict comparison: 500 MB available for 500 MB required counts as not enough, unlike the
    /// database check.
    /// </summary>
    public bool EnoughSpaceForAppFiles => AvailableAppFilesSpaceMb > RequiredAppFilesSpaceMb;

    public string DriveNameAppFiles { get; set; }
    
    // DBs
    public double RequiredDbSpaceMb { get; set; }
    public string RequiredDbSpaceAsString => ((int)RequiredDbSpaceMb).ToString(CultureInfo.InvariantCulture);
    
    public double AvailableDbsSpaceMb { get; set; }
    public string AvailableDbSpaceAsString => ((int)AvailableDbsSpaceMb).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Uses &gt;=, so exactly matching space, such as 500 for 500, passes.
    /// </summary>
    public bool EnoughSpaceForDb => AvailableDbsSpaceMb >= RequiredDbSpaceMb;
    
    public string DriveNameDb { get; set; }
    
    // General
    public bool HasEnoughSpace => EnoughSpaceForAppFiles && EnoughSpaceForDb;
}
