/*
 * Abstraction that returns the current UTC time; TimeSupplier reads the system clock.
 */
using System;

namespace Dratavo.CloudLink.Common
{
    public interface ITimeSupplier
    {
        DateTime GetUtcNow();
    }
}
