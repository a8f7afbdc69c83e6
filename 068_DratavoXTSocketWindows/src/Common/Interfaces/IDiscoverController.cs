namespace Dratavo.XTSocket.Common.Interfaces;

/// <summary>
/// Lists the program ids of the producers that currently offer a socket on this machine.
/// </summary>
public interface IDiscoverController
{
    IEnumerable<string> ActiveProducers();
}
