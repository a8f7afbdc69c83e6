/*
 * Kinds of user interaction; RecoverableIssue is the only member.
 */
namespace Dratavo.Connect.Installer.Common.UserInteraction;

public enum UserInteractionType
{
	RecoverableIssue
}
