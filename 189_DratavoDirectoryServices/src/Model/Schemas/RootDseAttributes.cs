namespace Dratavo.DirectoryServices.Model.Schemas
{
    /// <summary>
    /// Represents RootDSE attributes.
    /// </summary>
    public class RootDseAttributes
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RootDseAttributes"/> class.
        /// </summary>
        /// <param name="defaultNamingContextAttributeName">The name of the default naming context attribute.</param>
        public RootDseAttributes(string defaultNamingContextAttributeName)
        {
            // Holds the RootDSE attribute read to find the naming context; the default schemas put
            // defaultNamingContext or namingcontexts here.
            DefaultNamingContextAttributeName = defaultNamingContextAttributeName;
        }

        /// <summary>
        /// Gets the name of the default naming context attribute.
        /// </summary>
        public string DefaultNamingContextAttributeName { get; }
    }
}
