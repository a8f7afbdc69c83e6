/*
 * Base pre-restore step whose default does nothing; version-specific subclasses override it and
 * use the shared helper to move single keys between two override dictionaries.
 */
#nullable enable
using System.Collections.Generic;
using System.Reflection;
using Serilog;

namespace Dratavo.IoT.Installer.Common.Actions;

public class CheckConfigOverridesActionBase
{
    protected void MoveConfigOverrideIfNeeded(string key, Dictionary<string, string> from, Dictionary<string, string> to)
    {
        // An absent key does nothing. A present key overwrites any value already in `to`, and is
        // then removed from `from`.
        if (from.TryGetValue(key, out var address))
        {
            to[key] = address;
            from.Remove(key);
            Log.Debug("Moved {Key}", key);
        }
    }

    public virtual void CheckConfigOverridesBeforeRestore(InstallerConfigs installerConfigs)
    {
    }

    protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
}
