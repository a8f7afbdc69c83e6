namespace CloudLinkAdminUtility.Data
{
	/// <summary>
	/// Represents the export configuration model.
	/// </summary>
	public class ExportConfigurationModel
	{
		/// <summary>
		/// Plain data holder; both strings are carried as given, with no checks.
		/// </summary>
		public string BrokerConfiguration { get; set; }
		public string TransportConfiguration { get; set; }
	}
}
