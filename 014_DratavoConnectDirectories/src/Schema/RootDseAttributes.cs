/*
 * Holds the name of the root DSE attribute that gives the default naming context.
 */
namespace Dratavo.Connect.Directories.Schema;

public class RootDseAttributes
{
    public RootDseAttributes(
        string defaultNamingContextAttributeName
        )
    {
        DefaultNamingContextAttributeName = defaultNamingContextAttributeName;
    }

    public string DefaultNamingContextAttributeName { get; }
}
