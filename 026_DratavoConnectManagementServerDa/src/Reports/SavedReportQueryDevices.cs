/*
 * Stores which devices a saved report query targets, as device, group and device-type ids held in
 * strings, linked back to its owning query.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Reports
{
	public class SavedReportQueryDevices : IDatabaseEntity
	{
		public int Id { get; set; }

		public string DeviceIds { get; set; }

		public string GroupIds { get; set; }

		public string DeviceTypeIds { get; set; }

		/// <summary>
		/// Foreign key and back pointer
		/// </summary>
		public int SavedReportQueryId { get; set; }

		public virtual SavedReportQuery SavedReportQuery { get; set; }
	}
}
