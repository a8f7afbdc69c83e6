using System;

namespace Dratavo.Connect.FileStoreService
{
	/// <summary>
	/// Health report a file storage service sends to a central monitor; the thumbprint properties
	/// stay null when that certificate is not used.
	/// </summary>
	public class UpdateHealthDto
	{
		/// <summary>
		/// Total memory usage of the process
		/// </summary>
		public long MemoryUsageInBytes { get; set; }

		/// <summary>
		/// Timestamp the recorded health was triggered at
		/// </summary>
		public DateTimeOffset Timestamp { get; set; }

		/// <summary>
		/// Current HTTPS Certificate, if used
		/// </summary>
		public string HttpsCertificateThumbprint { get; set; }

		/// <summary>
		/// Current Root Certificate, if used
		/// </summary>
		public string RootCertificateThumbprint { get; set; }
	}
}
