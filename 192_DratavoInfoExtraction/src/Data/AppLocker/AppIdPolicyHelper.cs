using System.Runtime.InteropServices;

namespace Dratavo.InfoExtraction.Data.AppLocker
{
    /// <summary>
    /// The coclass interface of the AppLocker policy helper: "new AppIdPolicyHelper()" creates
    /// AppIdPolicyHelperClass through COM.
    /// </summary>
    [ComImport]
    [Guid("D500522D-465B-4C83-8008-00C4EC90A859")]
    [CoClass(typeof(AppIdPolicyHelperClass))]
    public interface AppIdPolicyHelper : IAppIdPolicyHelper
    {
    }
}
