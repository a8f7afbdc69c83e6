/*
 * Codes naming password rules: a minimum length, an uppercase letter and a lowercase letter.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public enum PasswordRequirementCode
    {
        HaveMinimumLength,

        HaveUppercaseLetter,

        HaveLowercaseLetter
    }
}
