/*
 * Chooses the MobiControl API paths for CloudLink discovery, configuration and certificates from
 * the product version kept in the settings table under the name version. The version string is
 * parsed with System.Version, which throws on a malformed value.
 */
using Dratavo.Data.SqlClient;
using System;
using System.Collections.Generic;

namespace Dratavo.TelnoNex.Persistence.CloudLink
{
	public static class MobiControlVersionSpecificUrlHandler
	{
		public static Dictionary<UrlTypes, string> ValidateMobiControlApiEndpointsForBrokerOrchestration(IDatabase database)
		{
			var mobiControlVersion = database.StoredProcedures["[dbo].[GEN_Settings_Get]"]
			 .AddParameter("Name", "version")
			 .ExecuteRecord(r => new Version(r["Data"].ToString()));

			// Only the major part is compared: a major below 2024 (for example 15.5.0) gets the
			// fixed paths, and 2024 or above gets the per-agent paths.
			if (mobiControlVersion != null && mobiControlVersion.Major < new Version("2024.0.0").Major)
			{
				return new Dictionary<UrlTypes, string>()
				{
					{ UrlTypes.Discovery, "MobiControl/api/cloudlink/discover" },
					{ UrlTypes.Configuration, "MobiControl/api/cloudlink/configure" },
					{ UrlTypes.ClientCertificate, "MobiControl/api/cloudlink/certificates" }
				};
			}
			else if (mobiControlVersion != null && mobiControlVersion.Major >= new Version("2024.0.0").Major)
			{
				// Each path holds a {0} placeholder that the caller must fill before use.
				return new Dictionary<UrlTypes, string>()
				{
					{ UrlTypes.Discovery, "MobiControl/api/cloudLinkAgents/{0}/discover" },
					{ UrlTypes.Configuration, "MobiControl/api/cloudLinkAgents/{0}/configure" },
					{ UrlTypes.ClientCertificate, "MobiControl/api/cloudLinkAgents/{0}/certificates" }
				};
			}
			// Reached only when mobiControlVersion is null, so callers must handle a null map.
			return null;
		}
	}
}
