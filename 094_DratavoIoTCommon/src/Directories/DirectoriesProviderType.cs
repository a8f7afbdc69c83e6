/*
 * Kinds of directory provider; Test is negative and Undefined is the zero default.
 */
namespace Dratavo.IoT.Common.Directories;

public enum DirectoriesProviderType
{
	Test = -10,
	Undefined = 0,
	ActiveDirectory = 1,
}
