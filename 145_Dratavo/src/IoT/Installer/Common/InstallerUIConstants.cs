/*
 * Defines one public constant string, named as a password placeholder, for installer UI code.
 */
namespace Dratavo.IoT.Installer.Common;

public class InstallerUiConstants
{
	public const string PasswordPlaceholder = "PASSWORD PLACEHOLDER";
}
