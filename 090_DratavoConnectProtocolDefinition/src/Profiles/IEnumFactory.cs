/*
 * Declares a factory that builds an Enum from value strings and optional matching labels.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using System.Collections.Generic;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
{
    public interface IEnumFactory
    {
       Enum Create(List<string> values, List<string> availableLabels = null);
    }
}
