/*
 * Live store of one Resource per ResourceTypeIds value, indexed by the enum's integer value. It is
 * also the state that conditions are checked against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public class ResourcesSet : IResourcesState
    {
        public static int ResourcesCount { get; } = Enum.GetNames(typeof(ResourceTypeIds)).Length;

        public static IReadOnlyList<ResourceTypeIds> Types { get; } = Enum.GetValues(typeof(ResourceTypeIds)).Cast<ResourceTypeIds>().ToArray();

        public Resource[] Resources { get; private set; } = new Resource[ResourcesCount];

        /// <summary>
        /// The indexer returns a boxed copy of the struct, which is a point-in-time value.
        /// </summary>
        public IResource this[ResourceTypeIds index] => Resources[(int)index];

        public override string ToString()
        {
            // Consumed values are joined in type order, for example 3;0;12.
            return string.Join(";", Resources.Select(x => x.Consumed));
        }
    }
}
