/*
 * Named asynchronous step; ExecuteAsync takes no arguments, while Context is settable.
 */
namespace Dratavo.Connect.Installer.Common.Services.Cloning;

internal interface IInfoAssembleStrategy
{
	string Name { get; }
	CloneContext Context { get; set; }
	Task ExecuteAsync();
}
