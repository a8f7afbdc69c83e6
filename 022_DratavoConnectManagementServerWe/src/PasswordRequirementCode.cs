/*
 * Password rule codes with implicit values, so HaveMinimumLength is zero.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public enum PasswordRequirementCode
    {
        HaveMinimumLength,
        HaveUppercaseLetter,
        HaveLowercaseLetter,
        Match,
    }
}
