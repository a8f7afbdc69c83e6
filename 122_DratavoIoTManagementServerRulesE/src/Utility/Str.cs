/*
 * Builds indentation of three spaces per level, so level 2 gives six.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

public static class Str
{
	public static string makeTab(int level)
	{
		return new string(' ', level * 3);
	}
}
