/*
 * Looks up the mapping registered for a source type and returns null when there is none; the
 * generic overload just forwards typeof(T).
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    public class MappingInfoContainer : IMappingInfoContainer
    {
        internal Dictionary<Type, MappingInfo> MappingInfoBySourceType { get; set; } = new Dictionary<Type, MappingInfo>();        

        public IMappingInfo Mapping<T>()
        {
            return Mapping(typeof(T));
        }

        public IMappingInfo Mapping(Type forType)
        {
            MappingInfo retVal = null;

            // The null check covers the internal setter replacing the dictionary with null.
            if(MappingInfoBySourceType != null && MappingInfoBySourceType.TryGetValue(forType, out retVal))
                return retVal;

            return null;
        }
    }
}
