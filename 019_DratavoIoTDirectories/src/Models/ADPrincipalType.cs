/*
 * Classifies principals as built-in, user, local group or global group.
 */
namespace Dratavo.IoT.Directories.Models;

public enum ADPrincipalType
{
    BuiltIn = 0,
    User = 1,
    LocalGroup = 2,
    GlobalGroup = 3,
}
