using System.Diagnostics.CodeAnalysis;
using Serilog;
using System;

namespace Dratavo.Connect.ManagementServer.Cache;

/// <summary>
/// Property values of one device plus three dirty sets: new ids, modified ids, and ids whose
/// history needs writing. An id can stay in both new and modified if it changes again before being
/// flushed.
/// </summary>
public class CachedDeviceState
{
    ///<summary>DeviceID - Used for tracing</summary>
    public int Id;

    ///<summary>Property ids matched to values</summary>
    public Dictionary<int, string> properties = new Dictionary<int, string>();

    ///<summary>Dirty - Modified DeviceProperties</summary>
    public HashSet<int> dirtyPropIdsModified = new HashSet<int>();

    ///<summary>Dirty - New Property</summary>
    public HashSet<int> dirtyPropIdsNew = new HashSet<int>();

    ///<summary>Dirty - Modified DeviceProperties Histogram</summary>
    public HashSet<int> dirtyPropIdsHist = new HashSet<int>();

    public CachedDeviceState(int deviceId)
    {
        Id = deviceId;
    }

    /// <summary>
    /// On a miss the out value is an empty string, not null, so check the return value.
    /// </summary>
    public bool TryGetProp(int propId, out string? value)
    {
        if(this.properties.TryGetValue(propId, out string? _value))
        {
            value = _value;
            return true;
        }
        value = "";
        return false;
    }

    /// <summary>
    /// Sets a prop value
    /// </summary>
    /// <param name="propId"></param>
    /// <param name="propVal"></param>
    /// <returns>Returns true if the prop was changed or new</returns>
    internal bool SetProp(int propId, string propVal)
    {
        // The properties dictionary itself is not locked here; only the dirty-set updates are.
        if(!properties.ContainsKey(propId))
        {
            properties[propId] = propVal;
            // The new and modified paths lock different objects, yet both add to dirtyPropIdsHist,
            // so the two locks do not exclude each other.
            lock (dirtyPropIdsNew)
            {
                dirtyPropIdsNew.Add(propId);
                dirtyPropIdsHist.Add(propId); //Everything is dirty on Hist when new
            }
            return true;
        }
        // Writing an equal value returns false and marks nothing dirty.
        if (properties[propId] != propVal)
        {
            properties[propId] = propVal;
            lock (dirtyPropIdsModified)
            {
                dirtyPropIdsModified.Add(propId);
                dirtyPropIdsHist.Add(propId); //Everything is dirty on Hist when modified
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Also drops the id from every dirty set, so a removed property is never written back.
    /// </summary>
    internal void RemoveProp(int propId)
    {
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
