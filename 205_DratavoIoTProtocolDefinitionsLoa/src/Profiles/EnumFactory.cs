/*
 * Builds an enumeration model by copying the given values and, when supplied, their labels in
 * order; a null label list leaves Labels untouched.
 */
namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles;

public class EnumFactory : IEnumFactory
{
    public Models.Data.Enum Create(List<string> values, List<string> availableLabels = null)
    {
        var enumFactory = new Models.Data.Enum();

        foreach (var v in values)
        {
            enumFactory.Values.Add(v);
        }

        if (availableLabels is not null)
        {
            foreach (var l in availableLabels)
            {
                enumFactory.Labels.Add(l);
            }
        }

        return enumFactory;
    }
}
