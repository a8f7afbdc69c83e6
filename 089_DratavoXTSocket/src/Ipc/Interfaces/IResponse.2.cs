/*
 * Callback contract whose OnEvent receives a response as a string.
 */
namespace Dratavo.XTSocket.Ipc.interfaces;

public interface IResponse
{
    void OnEvent(string response);
}
