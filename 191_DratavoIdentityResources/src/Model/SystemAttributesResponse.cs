/*
 * Sealed holder of an attribute's id, display name and abbreviation.
 */
namespace Dratavo.Identity.Resources.Model
{
    public sealed class SystemAttributesResponse
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
        public string Abbreviation { get; set; }
    }
}
