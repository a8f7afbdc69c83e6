using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.CustomerStatisticsService;

/// <summary>
/// Simple DataContract to carry the user login activity result to the on-premises server
/// </summary>
[DataContract]
public class UserLoginActivityData
{
    /// <summary>
    /// The parameterless constructor lets the data contract serializer and callers build an empty
    /// instance; every count then starts at zero.
    /// </summary>
    public UserLoginActivityData()
    {
    }

    /// <summary>
    /// Get or set number of web console users
    /// </summary>
    [DataMember]
    public int WebConsoleUserCount
    { get; set; }

    /// <summary>
    /// Get or set number of concurrent web console user sessions
    /// </summary>
    [DataMember]
    public int MaxConcurrentWebConsoleUserCount
    { get; set; }

    /// <summary>
    /// Get or set number of API users
    /// </summary>
    [DataMember]
    public int ApiUserCount
    { get; set; }
}
