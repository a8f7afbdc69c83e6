/*
 * Declares how an Enum is built from values and optional labels.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Data;
using System.Collections.Generic;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public interface IEnumFactory
    {
        Enum Create(List<string> values, List<string> availableLabels = null);
    }
}
