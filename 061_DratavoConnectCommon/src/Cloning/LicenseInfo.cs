/*
 * License data kept in the manifest; type and status are raw integers, and the three dates are
 * nullable, so a missing date stays null instead of taking a default DateTimeOffset value.
 */
namespace Dratavo.Connect.Common.Cloning;

public class LicenseInfo
{
    public int LicenseId { get; set; }
    public string? Key { get; set; }
    public int LicenseType { get; set; }
    public int Status { get; set; }
    public DateTimeOffset? StartDate { get; set; }
    public DateTimeOffset? EndDate { get; set; }
    public DateTimeOffset? UpdateDate { get; set; }
    public bool Enabled { get; set; }
    public int DeviceLimit { get; set; }
    public int ActivationId { get; set; }
    public string? SFAssetReferenceId { get; set; }
}
