using System;

namespace CloudLinkAdminUtility.Data
{
	/// <summary>
	/// The transport settings carried in an exported connection file.
	/// </summary>
	public class TransportConfiguration
	{
		public TimeSpan DelayBetweenReconnects { get; set; }
	}
}
