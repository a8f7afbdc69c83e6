namespace Dratavo.XTSocket.Common.Iam.Interfaces;

/// <summary>
/// Reports, as a time stamp, each time the application is brought to the user.
/// </summary>
public interface ILastOpenedApi
{
    event EventHandler<string> LastOpenedEvent;

    void Start();

    void Stop();
}
