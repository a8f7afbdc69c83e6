/*
 * Treats the Test provider type as matching any requested type; otherwise an exact match is
 * required.
 */
namespace Dratavo.Connect.Common.Directories
{
    public static class DirectoryProviderExtensions
    {
        public static bool IsOfTypeOrTest(this DirectoriesProviderType target, DirectoriesProviderType value)
        {
            return (target == value) || (target == DirectoriesProviderType.Test);
        }
    }
}
