namespace Dratavo.IoT.ManagementServer.Cache
{
    /// <summary>
    /// CachedDeviceState provides the basic device state along with all its properties.
    /// </summary>
    public class CachedDeviceState
    {
        /// <summary>
        /// Dictionary map of property id as a key and property value as a value.
        /// </summary>
        public Dictionary<int, string> properties = new Dictionary<int, string>();

        /// <summary>
        /// Set of modified property id.
        /// </summary>
        public HashSet<int> dirtyPropIdsModified = new HashSet<int>();

        /// <summary>
        /// Set of new property id inserted in Device State.
        /// </summary>
        public HashSet<int> dirtyPropIdsNew = new HashSet<int>();

        /// <summary>
        /// Set of modified and inserted property id.
        /// </summary>
        public HashSet<int> dirtyPropIdsHist = new HashSet<int>();

        /// <summary>
        /// Device identifier uniquely identifies to a device in the cache.
        /// </summary>
        public int Id;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedDeviceState"/> class.
        /// </summary>
        /// <param name="deviceId">Unique Device Id</param>
        public CachedDeviceState(int deviceId)
        {
            // No lock here; the dictionary and sets below are plain collections.
            Id = deviceId;
        }

        /// <summary>
        /// TryGetProp provides the property value based on the provided property id.
        /// </summary>
        /// <param name="propId">Unique property id</param>
        /// <param name="value">Out parameter to hold property value</param>
        /// <returns>True when the property found, otherwise false.</returns>
        public bool TryGetProp(int propId, out string value)
        {
            if (properties.TryGetValue(propId, out var propVal))
            {   
                value = propVal;
                return true;
            }
            // A missing property gives an empty string and false; callers must check the return
            // value.
            value = "";
            return false;
        }

        /// <summary>
        /// Sets property value based on the provided id. Maintains three data structures to determine modified and new properties.
        /// </summary>
        /// <param name="propId">Unique property id.</param>
        /// <param name="propVal">Property Value.</param>
        /// <returns>True when property value is successfully set else false.</returns>
        internal bool SetProp(int propId, string propVal)
        {
            // A first set marks the id new; a later different value marks it modified; an equal
            // value changes nothing and returns false. All new and changed ids also go into the
            // history set.
            if (!properties.ContainsKey(propId))
            {
                properties[propId] = propVal;
                // The lock guards only the dirty sets, and the new and modified paths lock
                // different objects while both write the history set, so those two paths do not
                // exclude each other; the dictionary write above is not guarded.
                lock (dirtyPropIdsNew)
                {
                    dirtyPropIdsNew.Add(propId);
                    dirtyPropIdsHist.Add(propId);
                }
                return true;
            }
            else if (properties[propId] != propVal)
            {
                properties[propId] = propVal;
                lock (dirtyPropIdsModified)
                {
                    dirtyPropIdsModified.Add(propId);
                    dirtyPropIdsHist.Add(propId);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove an existing property from device state.
        /// </summary>
        /// <param name="propId">Unique id of the property that needs to remove from device state.</param>
        internal void RemoveProp(int propId)
        {
            // Removes the id from the values and from all three dirty sets, so a removed property
            // is no longer reported as new or changed.
            if (properties.ContainsKey(propId))
            {
                properties.Remove(propId);
            }
            if (dirtyPropIdsHist.Contains(propId))
            {
                dirtyPropIdsHist.Remove(propId);
            }
            if (dirtyPropIdsModified.Contains(propId))
            {
                dirtyPropIdsModified.Remove(propId);
            }
            if (dirtyPropIdsNew.Contains(propId))
            {
                dirtyPropIdsNew.Remove(propId);
            }
        }
    }
}
