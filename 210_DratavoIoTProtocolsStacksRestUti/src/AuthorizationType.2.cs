namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

/// <summary>
/// The names are spelled as they stand, so renaming them can break stored configuration.
/// </summary>
public enum AuthorizationType
{
    NoSecurity,
    Basic,
    OAth2AuthCode,
    OAth2Implicit,
    OAth2ResOwnerCred,
    Oath2ClientCred,
    Token,
    Digest
}
