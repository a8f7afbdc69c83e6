using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.GoogleCloud;

/// <summary>
/// Contains methods for evaluating Custom Property, we try to keep this logic here instead of DispatcherMessage.cs class
/// </summary>
public class GoogleCloudPubSubEventCustomPropertyService : IGoogleCloudPubSubEventCustomPropertyService
{
	#region Constructor
	public GoogleCloudPubSubEventCustomPropertyService(ICacheManager cacheManager)
	{
		CacheManager = cacheManager;
	}
	#endregion

	#region Private Properties

	private ICacheManager CacheManager { get; }
	/// <summary>
	/// Fetched from the cache manager on every access instead of being held.
	/// </summary>
	private ICacheManagerDevice CacheManagerDevice => CacheManager.GetCacheManagerDevice();

	#endregion

	#region Methods

	/// <summary>
	/// Evaluates the and return device connection state in simplified way : i.e. connected or disconnected
	/// </summary>
	private string GetDeviceConnectionStatusSimplified(IDevice device)
	{
		// Any state other than connected, including unknown ones, counts as "Disconnected".
		return device.ConnectionStatus != ConnectionStatus.Connected ? "Disconnected" : "Connected";
	}


	/// <summary>
	/// Evaluates the custom property or null.
	/// </summary>
	public async Task<string> EvaluateCustomPropertyOrNullAsync(IDevice device, GoogleCloudPubSubPropertyEvaluatorCode? propertyEvaluator)
	{
		// A null evaluator or a code with no case gives null, so the caller can skip the property.
		return propertyEvaluator switch
		{
			GoogleCloudPubSubPropertyEvaluatorCode.GetDeviceConnectionStatusSimplified => GetDeviceConnectionStatusSimplified(device),
			GoogleCloudPubSubPropertyEvaluatorCode.GetDateTimeUtc => DateTime.UtcNow.ToString("O"),
			_ => null
		};
	}

	#endregion
}
