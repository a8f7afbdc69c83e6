using System;

namespace Dratavo.Connect.Simulators.Common.Mqtt;

/// <summary>
/// Observation for "Value": {"Id":"1",  "Value":"Current Value"}
///
/// </summary>
public class Observation<T>
{
    /// <summary>
    /// Actual data 
    /// </summary>
    public T Value { get; set; }

    /// <summary>
    /// Action item identifier
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Default Constructor
    /// </summary>
    public Observation()
    {
        // Both start unset: Id is null and Value is the default of T, so null for reference types
        // and zero for numbers.
        Id = null;
        Value = default(T);
    }
}
