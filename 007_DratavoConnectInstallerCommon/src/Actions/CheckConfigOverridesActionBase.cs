using System.Collections.Generic;
using System.Reflection;
using Serilog;

namespace Dratavo.Connect.Installer.Common.Actions
{
    public class CheckConfigOverridesActionBase
    {
        protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Moves <paramref name="key"/> from <paramref name="from"/> to <paramref name="to"/>
        /// Move if present in "from", overwriting any value in "to"
        /// </summary>
        protected void MoveConfigOverrideIfNeeded(string key, Dictionary<string, string> from, Dictionary<string, string> to)
        {
            // Nothing happens when the key is absent from the source, so calling this repeatedly
            // is harmless.
            if (from.TryGetValue(key, out var value))
            {
                // The indexer overwrites an existing value in the target instead of throwing like
                // Add would.
                to[key] = value;
                from.Remove(key);
                Log.Debug("Moved {Key}", key);
            }
        }

        /// <summary>
        /// The base version makes no changes; derived versions supply the moves.
        /// </summary>
        public virtual void CheckConfigOverridesBeforeRestore(InstallerConfigs installerConfigs)
        {
        }
    }
}
