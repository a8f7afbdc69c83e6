/*
 * Defines twelve comparison operations, each given an explicit integer from 0 to 11, so each name
 * keeps its number even if the members are reordered.
 */
namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Operations available when filtering devices.
    /// </summary>
    public enum DeviceFilterOperation
    {
        Less = 0,
        Greater = 1,
        LessOrEqual = 2,
        GreaterOrEqual = 3,
        Equal = 4,
        NotEqual = 5,
        /// <summary>
        /// From here on, each text match is followed by its negated form at the next odd number.
        /// </summary>
        Contains = 6,
        NotContains = 7,
        StartsWith = 8,
        NotStartsWith = 9,
        EndsWith = 10,
        NotEndsWith = 11,
    }
}
