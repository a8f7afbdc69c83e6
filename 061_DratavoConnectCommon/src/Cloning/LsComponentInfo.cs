/*
 * LS component entry that adds a single HTTPS port to the base data.
 */
namespace Dratavo.Connect.Common.Cloning;

public class LsComponentInfo : ConnectComponentInfo
{
    public int HttpsPort { get; set; }
}
