/*
 * FS component entry that adds its HTTP and HTTPS ports to the base data.
 */
namespace Dratavo.Connect.Common.Cloning;

public class FsComponentInfo : ConnectComponentInfo
{
    public int HttpPort { get; set; }
    public int HttpsPort { get; set; }
}
