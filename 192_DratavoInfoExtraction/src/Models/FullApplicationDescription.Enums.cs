/*
 * Enumerations that name hash algorithms and engine categories for full application descriptions.
 */
namespace Dratavo.InfoExtraction.Models
{
    public enum HashType
    {
        Sha256,
        Sha1
    }

    public enum EngineType
    {
        PackageBased,
        AppxAndXap,
        ExeAndDll,
        MsiAndPs1
    }
}
