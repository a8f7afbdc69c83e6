/*
 * Bit-flag enum of enrollment security options that can be combined with bitwise OR.
 */
using System;

namespace Dratavo.TelnoNex.DraveNia.EnrollmentService;

[Flags]
public enum SecurityProfile
{
    None = 0,
    /// <summary>
    /// Bit 0, value 1; None (0) means no flag is set.
    /// </summary>
    CommonCriteriaEnabled = 1 << 0
}
