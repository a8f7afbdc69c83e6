/*
 * Three-level result of an SQL test: success, warning or error.
 */
namespace Dratavo.Connect.Installer.Common.Services;

public enum SqlTestStatus
{
	SUCCESS,
	WARNING,
	ERROR,
}
