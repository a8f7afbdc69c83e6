/*
 * Looks up the IMappingInfo for a type, given either as a generic argument or as a Type value.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    public interface IMappingInfoContainer
    {
        IMappingInfo Mapping<T>();

        IMappingInfo Mapping(Type forType);
    }
}
