using System.Linq;

namespace Dratavo.Connect.ManagementServer.Filters;

/// <summary>
/// Values are exchanged by number with the front end, so existing numbers must stay as they are.
/// </summary>
public enum SPECIALACCESS
{
    //Do not change order recieved from the Front End, needs to be the same
    NONE = 0,
    /// <summary>
    /// New members need new numbers and must not reuse existing ones.
    /// </summary>
    SCIM = 1,
}
