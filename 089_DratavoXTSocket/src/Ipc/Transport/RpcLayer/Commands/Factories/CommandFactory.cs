/*
 * Resolves the command for a request type from the service provider, using the request type as the
 * registration key.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Factories;

internal class CommandFactory: ICommandFactory
{
    private IServiceProvider _serviceProvider;

    public CommandFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public ICommand? GetCommand(RequestType requestType)
    {
        try
        {
            return _serviceProvider.GetRequiredKeyedService<ICommand>(requestType);
        }
        catch (InvalidOperationException)
        {
            // A failed resolution, such as no command being registered under this type, is
            // reported as null rather than thrown.
            return null;
        }
    }
}
