/*
 * Defines a parameterless callback type that yields a broker Uri when invoked.
 */
using System;

namespace Dratavo.CloudLink.Server
{
    public delegate Uri BrokerUriSupplier();
}
