/*
 * Declares how a Range is built from max and min strings.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Data;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public interface IRangeFactory
    {
        Range Create(string max, string min);
    }
}
