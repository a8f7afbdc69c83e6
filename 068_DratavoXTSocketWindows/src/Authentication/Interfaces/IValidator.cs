using System.Security.Cryptography.Pkcs;

namespace Dratavo.XTSocket.Windows.Authentication.Interfaces;

/// <summary>
/// One rule a file signature must meet.
/// </summary>
internal interface IValidator
{
    bool Validate(SignedCms signedCms);
}
