using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// Extension stays null until set, and Binding falls back to Post.
    /// </summary>
    public class UpdateUrlRequest
    {
        /// <summary>
        /// Gets the extension collection.
        /// </summary>
        public List<ApplicationExtension> Extension { get; set; }

        /// <summary>
        /// Gets the binding Type associated with the resource URL according to SAML standards.
        /// </summary>
        public SamlBindingTypes Binding { get; set; } = SamlBindingTypes.Post;
    }
}
