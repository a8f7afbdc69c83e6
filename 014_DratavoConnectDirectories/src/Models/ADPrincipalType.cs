/*
 * Kinds of principal an ADPrincipal can report, numbered from zero.
 */
namespace Dratavo.Connect.Directories.Models;

public enum ADPrincipalType
{
    BuiltIn = 0,
    User = 1,
    LocalGroup = 2,
    GlobalGroup = 3
}
