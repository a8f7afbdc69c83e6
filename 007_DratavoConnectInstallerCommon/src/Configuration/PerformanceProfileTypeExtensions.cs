/*
 * Maps a performance profile to text shown to users. Three known values get fixed labels, and any
 * other value falls back to its enum name.
 */
namespace Dratavo.Connect.Installer.Common.Configuration
{
    public static class PerformanceProfileTypeExtensions
    {
        public static string ToDisplayName(this PerformanceProfileType profile)
        {
            return profile switch
            {
                PerformanceProfileType.Small => "All-in-One (Small)",
                PerformanceProfileType.Large => "All-in-One (Large)",
                PerformanceProfileType.Distributed => "Distributed",
                _ => profile.ToString()
            };
        }
    }
}
