/*
 * Holds the name of the object-class attribute and the two values of that attribute that mark a
 * directory entry as a user or as a group; all are fixed at construction.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public class GeneralAttributes
{
    public GeneralAttributes(string objectClassAttributeName, string objectClassUserAttributeValue, string objectClassGroupAttributeValue)
    {
        ObjectClassAttributeName = objectClassAttributeName;
        ObjectClassUserAttributeValue = objectClassUserAttributeValue;
        ObjectClassGroupAttributeValue = objectClassGroupAttributeValue;
    }

    public string ObjectClassAttributeName { get; }

    public string ObjectClassUserAttributeValue { get; }

    public string ObjectClassGroupAttributeValue { get; }
}
