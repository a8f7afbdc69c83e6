/*
 * Declares a factory that builds a Range from maximum and minimum value strings.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Data;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
{
    public interface IRangeFactory
    {
        Range Create(string max, string min);
    }
}
