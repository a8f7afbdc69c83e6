using System.Globalization;

namespace Dratavo.HelpDesk.Framework.Messaging
{
	/// <summary>
	/// Names of the messages whose name depends on a type or a service, as the "messaging" section lists them:
	/// "Group.Event" with the type in lower case between, e.g. "Activity.note.Created".
	/// </summary>
	public static class MessageNames
	{
		private static string Name(string group, string type, string messageEvent)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", group, (type ?? string.Empty).ToLowerInvariant(), messageEvent);
		}

		public static class Activity
		{
			public static string Created(string activityType) => Name("Activity", activityType, "Created");

			public static string Updated(string activityType) => Name("Activity", activityType, "Updated");

			public static string Deleted(string activityType) => Name("Activity", activityType, "Deleted");
		}

		/// <summary>
		/// Requests to act on an activity's resources, e.g. to delete an attachment's file.
		/// </summary>
		public static class Action
		{
			public static string Delete(string activityType) => Name("Action", activityType, "Delete");
		}

		/// <summary>
		/// Changes of a service's cached configuration.
		/// </summary>
		public static class Configurations
		{
			public static string Updated(string serviceName) => Name("Configurations", serviceName, "Updated");

			public static string Deleted(string serviceName) => Name("Configurations", serviceName, "Deleted");
		}
	}
}
