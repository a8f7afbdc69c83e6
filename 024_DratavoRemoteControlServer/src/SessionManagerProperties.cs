using System;

namespace Dratavo.RemoteControl.Server
{
	/// <summary>
	/// Environment properties for session manager.
	/// </summary>
	public class SessionManagerProperties
	{
		/// <summary>
		/// MobiControl connection Id.
		/// </summary>
		public Int32 McConnectionId { get; private set; }

		/// <summary>
		/// Application server id.
		/// </summary>
		public Guid HostId { get;  private set; }

		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="mcConnectionId">MobiControl connection Id.</param>
		/// <param name="hostId">Application server id.</param>
		public SessionManagerProperties(Int32 mcConnectionId, Guid hostId) {
			// Both values are fixed at construction. A McConnectionId below zero makes
			// GetSessionData skip its database lookup.
			McConnectionId = mcConnectionId;
			HostId = hostId;
		}

	}
}
