/*
 * Comparison and text-match operators for device filters; each Not operator directly follows its
 * positive form.
 */
namespace Dratavo.Connect.ManagementServer.Services.Database;

public enum DeviceFilterOperation
{
    Less = 0,
    Greater = 1,
    LessOrEqual = 2,
    GreaterOrEqual = 3,
    Equal = 4,
    NotEqual = 5,
    Contains = 6,
    NotContains = 7,
    StartsWith = 8,
    NotStartsWith = 9,
    EndsWith = 10,
    NotEndsWith = 11
}
