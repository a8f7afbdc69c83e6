// Stands in for the CERTENROLLLib interop assembly (Windows CertEnroll.dll): the CObjectId coclass and the
// IObjectId member that Dratavo.Cryptography calls. Calls go through IDispatch by member name, so on Windows
// they reach the real CertEnroll object; elsewhere creating it throws, as CertEnroll is not there.
using System.Runtime.InteropServices;

namespace CERTENROLLLib
{
    [ComImport]
    [Guid("728AB300-217D-11DA-B2A4-000E7BBB2B09")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IObjectId
    {
        void InitializeFromAlgorithmName(ObjectIdGroupId GroupId, ObjectIdPublicKeyFlags KeyFlags, AlgorithmFlags AlgFlags, [MarshalAs(UnmanagedType.BStr)] string strAlgorithmName);
    }

    [ComImport]
    [Guid("728AB300-217D-11DA-B2A4-000E7BBB2B09")]
    [CoClass(typeof(CObjectIdClass))]
    public interface CObjectId : IObjectId
    {
    }

    [ComImport]
    [Guid("884E2000-217D-11DA-B2A4-000E7BBB2B09")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CObjectIdClass
    {
    }
}
