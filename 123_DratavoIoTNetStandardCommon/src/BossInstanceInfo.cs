/*
 * Plain holder pairing a component identifier with its product version.
 */
namespace Dratavo.IoT.NetStandardCommon
{
    public class BossInstanceInfo
    {
        public string ComponentId { get; set; }
        public ProductVersion ProductVersion { get; set; }
    }
}
