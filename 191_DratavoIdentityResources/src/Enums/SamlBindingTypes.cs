/*
 * Names three binding types; numbering starts at 0, so the default is Redirect.
 */
namespace Dratavo.Identity.Resources.Enums
{
    public enum SamlBindingTypes
    {
        Redirect = 0,
        Post = 1,
        Artifact = 2
    }
}
