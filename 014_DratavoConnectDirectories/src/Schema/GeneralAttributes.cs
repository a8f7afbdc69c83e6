/*
 * Holds the name of the attribute that gives an entry's class, and the two values of it that mark
 * users and groups; all three are fixed at construction.
 */
namespace Dratavo.Connect.Directories.Schema;

public class GeneralAttributes
{
    public GeneralAttributes(
        string objectClassAttributeName,
        string objectClassUserAttributeValue,
        string objectClassGroupAttributeValue
        )
    {
        ObjectClassAttributeName = objectClassAttributeName;
        ObjectClassUserAttributeValue = objectClassUserAttributeValue;
        ObjectClassGroupAttributeValue = objectClassGroupAttributeValue;
    }

    public string ObjectClassAttributeName { get; }

    public string ObjectClassUserAttributeValue { get; }

    public string ObjectClassGroupAttributeValue { get; }
}
