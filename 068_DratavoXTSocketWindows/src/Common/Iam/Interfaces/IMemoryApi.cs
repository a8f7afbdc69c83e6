namespace Dratavo.XTSocket.Common.Iam.Interfaces;

public interface IMemoryApi
{
    /// <summary>
    /// Physical memory of the machine in MiB.
    /// </summary>
    long FetchTotalMemorySize();
}
