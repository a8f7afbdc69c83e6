/*
 * MS component entry with mode, weight, a disabled flag and its ports; the FS ports are nullable
 * and stay null when absent.
 */
namespace Dratavo.Connect.Common.Cloning;

public class MsComponentInfo : ConnectComponentInfo
{
    public int ComponentMode { get; set; }
    public int Weight { get; set; }
    public bool Disabled { get; set; }
    public int HttpsPort { get; set; }
    public int PaCommPort { get; set; }
    public int ClusterPort { get; set; }
    public int? FsHttpPort { get; set; }
    public int? FsHttpsPort { get; set; }

    public override ICollection<string> GetProgramFilesFolderNames()
    {
        // Appends two fixed folder names to the base list, so the result holds three entries: the
        // service's own folder plus the Database and Frontend folders.
        var names = base.GetProgramFilesFolderNames();
        names.Add("Dratavo.Connect.ManagementServer.Database");
        names.Add("Dratavo.Connect.ManagementServer.Frontend");
        return names;
    }
}
