/*
 * Identifies a Windows service by machine, service name, path and display name.
 */
namespace Dratavo.IoT.Common.Cloning;

public interface IWindowsServiceComponent
{
	string MachineName { get; set; }
	string ServiceName { get; set; }
	string ServicePath { get; set; }
	string DisplayName { get; set; }
}
