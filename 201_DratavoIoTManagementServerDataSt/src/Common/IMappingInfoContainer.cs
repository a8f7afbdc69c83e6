/*
 * Returns mapping info for a type, given either as a generic argument or as a Type object.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.Common
{
    public interface IMappingInfoContainer
    {
        IMappingInfo Mapping<T>();
        IMappingInfo Mapping(Type forType);
    }
}
