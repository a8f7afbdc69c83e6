/*
 * Builds an enum model by copying the given values, and the labels if any, into the model's lists
 * in their given order.
 */
using System.Collections.Generic;
using EnumModel = Dratavo.Connect.ProtocolDefinitions.Models.Data.Enum;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles;

public class EnumFactory : IEnumFactory
{
    /// <inheritdoc />
    public EnumModel Create(List<string> values, List<string> availableLabels = null)
    {
        var enumModel = new EnumModel();
        foreach (var item in values)
        {
            enumModel.Values.Add(item);
        }

        // A null label list leaves Labels as the model created it.
        if (availableLabels != null)
        {
            foreach (var item in availableLabels)
            {
                enumModel.Labels.Add(item);
            }
        }

        return enumModel;
    }
}
