/*
 * Keys for system-level settings. Only the stored version number is defined.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Database
{
    public enum SystemSettingsKey
    {
        SurfVersionNo
    }
}
