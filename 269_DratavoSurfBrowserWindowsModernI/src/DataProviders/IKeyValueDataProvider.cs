using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
	/// <summary>
	/// Keys are plain text, and the KeyValue table declares no uniqueness on Key.
	/// </summary>
	internal interface IKeyValueDataProvider
    {
		/// <summary>
		/// To get the value stored for a key
		/// </summary>
		/// <param name="key">key of the value</param>
		string GetValue(string key);

		/// <summary>
		/// To set the value stored for a key
		/// </summary>
		/// <param name="key">key of the value</param>
		/// <param name="value">value to store</param>
		int SetValue(string key, string value);
	}
}
