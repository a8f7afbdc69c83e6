/*
 * Processing priorities stored as bytes and numbered 1 to 6, so default(Priorities), zero, matches
 * no member.
 */
namespace Dratavo.IoT.Common.ProcessingPriorities;

public enum Priorities : byte
{
    Initialization = 1,

    Service = 2,
        
    High = 3,

    Medium = 4,

    Low = 5,

    Maintenance = 6
}
