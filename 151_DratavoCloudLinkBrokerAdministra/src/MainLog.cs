namespace Dratavo.CloudLink.Broker.Administration
{
	/// <summary>
	/// Common variables for instrumentation messages
	/// </summary>
	public static class MainLog
	{
		/// <summary>
		/// Event classes.
		/// </summary>
		public static class EventClass
		{
			/// <summary>
			/// Default event class.
			/// </summary>
			public const int Unknown = 0;

			/// <summary>
			/// User management component operations.
			/// </summary>
			public const int User = 1;

			/// <summary>
			/// Device management operations.
			/// </summary>
			public const int Device = 2;

			/// <summary>
			/// Server management component operations.
			/// </summary>
			public const int Server = 3;

			/// <summary>
			/// System related events, such as user logon and server startup/shutdown.
			/// </summary>
			public const int System = 4;

			/// <summary>
			/// Administration component operations.
			/// </summary>
			public const int Administration = 5;

			/// <summary>
			/// CloudLink administration component operations.
			/// </summary>
			public const int CloudLinkAdministration = 5;
		}

		/// <summary>
		/// Event severity levels.
		/// </summary>
		public static class Severity
		{
			/// <summary>
			/// An information message that does not require any action.
			/// </summary>
			public const int Information = 0;

			/// <summary>
			/// A warning message that may suggest a problem, but not critical.
			/// </summary>
			public const int Warning = 1;

			/// <summary>
			/// Error message that requires an immediate attention.
			/// </summary>
			public const int Error = 2;
		}

		/// <summary>
		/// Event identifiers to be used in the instrumentation messages.
		/// </summary>
		public static class Event
		{
			/// <summary>
			/// Indicates an administration command is starting.
			/// </summary>
			/// <remarks>No translation in the event catalog.</remarks>
			public const int AdministrationCommandStarting = 10201;

			/// <summary>
			/// Indicates an administration command is finished.
			/// </summary>
			/// <remarks>No translation in the event catalog.</remarks>
			public const int AdministrationCommandFinished = 10202;

			/// <summary>
			/// Indicates an administration command has failed.
			/// </summary>
			/// <remarks>No translation in the event catalog.</remarks>
			public const int AdministrationCommandFailed = 10203;

			/// <summary>
			/// Indicates an administration command has been cancelled.
			/// </summary>
			/// <remarks>No translation in the event catalog.</remarks>
			public const int AdministrationCommandCancelled = 10204;
		}
	}
}
