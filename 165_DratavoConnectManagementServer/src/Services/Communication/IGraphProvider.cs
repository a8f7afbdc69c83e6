using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
	/// <summary>
	/// Reads users' groups through Microsoft Graph.
	/// </summary>
	public interface IGraphProvider
	{
		/// <summary>
		/// Property to retrieve whether Graph API is enabled for user retrieval. 
		/// This can happen because: 
		/// 1. If the IdP is not local/incontact it will return enabled. 
		/// 2. If the IdP is either local or incontact, the IAM cert will be used to generate an auth token 
		/// to be able to call Microsoft Graph API. In this case, this property will be enabled only if Graph API is enabled at the MS side.
		/// </summary>
		bool IsGraphApiEnabled { get; }

		/// <summary>
		/// Must run before group lookups, and after Reset.
		/// </summary>
		Task InitializeAsync(ApplicationDbContext context);

		/// <summary>
		/// The user id is passed to Graph as a string.
		/// </summary>
		Task<List<string>> GetUserGroupsByUserIdAsync(string userId);

		/// <summary>
		/// Clears the initialized state, so InitializeAsync has to run again before further
		/// lookups.
		/// </summary>
		void Reset();
	}
}
