/*
 * Stores settings by key along with a previous payload value and a user-configurable flag, and
 * reports whether that payload changed.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
	internal interface ISettingsProvider
    {
		void UpdateOrCreateKey(string key, string value, string valuePayloadPrev, bool isUserConfigurable);

		string GetValue(string key);

		bool IsPayloadDataUpdated(string key, string valuePayloadPrev, bool isUserConfigurable);
    }
}
