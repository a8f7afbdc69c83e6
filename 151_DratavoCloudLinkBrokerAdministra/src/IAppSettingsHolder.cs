using Dratavo.NetStandard.Json;

namespace Dratavo.CloudLink.Broker.Administration
{
	/// <summary>
	/// Ensures that the implementors of this interface are guaranteed to have appsettings file path.
	/// </summary>
	internal interface IAppSettingsHolder
	{
		/// <summary>
		/// Custom appsettings file to load.
		/// </summary>
		string AppSettingsFilePath { get; }
	}
}
