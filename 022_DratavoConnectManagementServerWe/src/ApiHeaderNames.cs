/*
 * Constant names of headers that carry total counts: one general page total, and one each for
 * devices, found devices, new devices, manufacturers and models.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ApiHeaderNames
    {
        public const string PageTotalCount = "total-count";
        public const string TotalDevicesCount = "total-count-devices";
        public const string TotalDevicesFoundCount = "total-count-devices-found";
        public const string TotalDevicesNewCount = "total-count-devices-new";
        public const string TotalManufacturersCount = "total-count-manufacturers";
        public const string TotalModelsCount = "total-count-models";
    }
}
